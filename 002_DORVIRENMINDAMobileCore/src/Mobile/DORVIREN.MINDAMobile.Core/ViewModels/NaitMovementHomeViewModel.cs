/*
 * Drives the NAIT movement home screen. LoadRecentEvents fetches the current herd's movement
 * events, groups them by local day and counts unsent animals. StartNaitMovementEvent and
 * BeginEditEvent place a new or existing event in the shared session for the later steps. The
 * session is fetched from the IoC container on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitMovementHomeViewModel
	{

		private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitMovementHomeViewModel)}";

		private readonly DataContext _dataContext;

		private ApplicationSession _session => IoC.Get<ApplicationSession>();

		public List<RecentNaitMovementDateGroupModel> RecentEvents { get; private set; }
		public int UnsentEventsCount { get; private set; }

		public Herd CurrentHerd { get { return _session.CurrentHerd; } }

		public bool HasLoadedEvents { get; set; } = false;

		public string UnsentEventsMessage
		{
			get
			{
				// Before LoadRecentEvents the list is empty, so this gives "No recent events".
				// After loading, 1 gives "1 unsent event" and 3 gives "3 unsent events".
				if (RecentEvents.Count == 0)
				{
					return "No recent events";
				}

				if(UnsentEventsCount < 1)
				{
					return "All events uploaded";
				}

				return $"{UnsentEventsCount} unsent event{(UnsentEventsCount == 1 ? string.Empty : "s")}";
			}
		}
		public NaitMovementHomeViewModel(DataContext dataContext)
		{
			_dataContext = dataContext;
			RecentEvents = new List<RecentNaitMovementDateGroupModel>();
		}

		public void LoadRecentEvents()
		{
			if (CurrentHerd == null)
				return;

			var recentEvents = _dataContext.AnimalEvents.GetAllNaitMovementEvents(CurrentHerd.AnimalGroupBPNumber).ToList();

			// Days are ordered newest first, and events within a day newest first. Grouping uses
			// the local date, so events on one UTC day can land in different groups.
			var groupedRecentEvents = recentEvents.GroupBy(m => m.EventDate.ToLocalTime().Date)
				.Select(g => new RecentNaitMovementDateGroupModel
				{
					Date = g.Key,
					NaitMovements = g.OrderByDescending(x => x.EventDate).Select(m => new RecentNaitMovementModel(m)).ToList()
				}).OrderByDescending(x => x.Date).ToList();

			// Counts associated animals whose status is not Uploaded, not events. For example,
			// events with 3 and 2 animals, one of them uploaded, give 4.
			UnsentEventsCount = recentEvents.Sum(m => m.AssociatedAnimals.Count(a => a.Status != EventStatus.Uploaded));

			RecentEvents = groupedRecentEvents;
			HasLoadedEvents = true;
		}

		public AnimalEvent CurrentEvent { get { return _session.CurrentEvent; } }

		protected virtual void RunOnBackgroundThread(Action action)
		{
			ThreadPool.QueueUserWorkItem((context) => { action(); });
		}

		public void StartNaitMovementEvent()
		{
			_session.CurrentEvent = new NaitMovementEvent
			{
				Id = Guid.NewGuid(),
				CreatedDate = DateTime.Now,
				EventDate = DateTime.Now.Date.ToUniversalTime(),
				EventType = EventType.NaitMovement,
				Status = EventStatus.ReadyForUpload,
				AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
				AssociatedAnimals = new List<AssociatedCow>()
			};
		}

		public void BeginEditEvent(RecentNaitMovementModel recentEvent)
		{
			// The EditingUnsent status is saved before the event becomes the session's current
			// event.
			recentEvent.Event.Status = EventStatus.EditingUnsent;
			_dataContext.AnimalEvents.Update(recentEvent.Event);
			_session.CurrentEvent = recentEvent.Event;
			_session.IsEditingUnsent = true;
		}
	}
}
