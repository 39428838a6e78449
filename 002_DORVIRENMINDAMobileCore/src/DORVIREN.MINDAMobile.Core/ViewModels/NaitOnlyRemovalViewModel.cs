/*
 * Runs the recent-removals screen and starts or edits removal events through the shared
 * application session. LoadRecentEvents reads the herd's removal events and splits them into
 * unsent and sent. It wraps each in a date-group row and groups the rows by local day, newest
 * first. It then sets the list, the unsent count and the loaded flag, and raises ItemsChanged
 * last. StartRemovalEvent and BeginEditEvent write the session's current event, original event and
 * event type, which later screens read, and ResetSession clears them. The session is fetched from
 * the IoC container on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyRemovalViewModel
	{
		readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyRemovalViewModel)}";
		private ApplicationSettings _settings;
		private DataContext _dataContext;

		/// <summary>
		/// Invoked only at the end of LoadRecentEvents, after every property has been replaced; the
		/// null-conditional call allows no subscriber.
		/// </summary>
		public Action ItemsChanged;
		private ApplicationSession _session => IoC.Get<ApplicationSession>();

		public string Title
		{
			get { return $"NAIT only"; }
		}

		public string ButtonText
		{
			get { return NaitOnlyType.Removal.Description(); }
		}

		public bool HasLoadedEvents { get; set; }

		public int UnsentEventsCount { get; private set; }

		public List<GenericSectionModel<RecentNaitOnlyRemovalDateGroupModel>> RecentEvents { get; private set; }

		public NaitOnlyRemovalViewModel(ApplicationSettings settings, DataContext dataContext)
        {
            _settings = settings;
            _dataContext = dataContext;
			RecentEvents = new List<GenericSectionModel<RecentNaitOnlyRemovalDateGroupModel>>();
		}

        public Herd CurrentHerd => _session.CurrentHerd;

		/// <summary>
		/// Reads the per-herd, per-device introduction flag for removals, keyed by the current
		/// herd's number.
		/// </summary>
		public bool ShouldSeeIntroduction => _settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Removal, CurrentHerd.AnimalGroupBPNumber);

		public string UnsentEventsText
		{
			get
			{
				// The empty-list check comes first, so a herd with no listed rows shows "No recent
				// events" whatever the count is. Otherwise 1 gives "1 unsent event" and 3 gives "3
				// unsent events".
				if (RecentEvents.Count == 0)
				{
					return "No recent events";
				}

				if (UnsentEventsCount < 1)
				{
					return "All events uploaded";
				}

                return $"{UnsentEventsCount} unsent event{(UnsentEventsCount == 1 ? string.Empty : "s")}";
			}
		}

		public void ResetSession()
		{
            _session.CurrentNaitOnlyEvent = null;
            _session.OriginalNaitOnlyEvent = null;
            _session.IsRecoveringBatch = false;
		}

		public void LoadRecentEvents()
        {
			// With no herd, nothing changes: HasLoadedEvents keeps its value and ItemsChanged is
			// not raised.
			if (CurrentHerd == null)
			{
				return;
			}

			var uploadedEvents = _dataContext.NaitOnly.GetAllEventsOfType<NaitOnlyRemovalEvent>(CurrentHerd.AnimalGroupBPNumber, NaitOnlyType.Removal);

			// Pending and PendingEditingUnsent are counted as unsent. Events with no selected
			// animal are left out of both lists.
			var unsentEvents = uploadedEvents
                .Where(x => (x.Status == EventStatus.Pending || x.Status == EventStatus.PendingEditingUnsent)
					   && x.AssociatedEids.Any(a => a.Selected)).ToList();

            // Every other status counts as sent.
            var sentEvents = uploadedEvents
				.Where(x => x.Status != EventStatus.Pending && x.Status != EventStatus.PendingEditingUnsent
						&& x.AssociatedEids.Any(a => a.Selected)).ToList();

			List<RecentNaitOnlyRemovalDateGroupModel> recentEvents = new List<RecentNaitOnlyRemovalDateGroupModel>();

			// Sent rows fill only RemovalGroup and pending rows fill only RemovalPendingGroup, so
			// each row built here has exactly one of the two set.
			foreach (var recent in sentEvents)
			{
				recentEvents.Add(new RecentNaitOnlyRemovalDateGroupModel
				{
					Date = recent.EventDate,
					RemovalGroup = new RecentNaitOnlyRemovalGroupModel(recent),
				});
			}

			foreach (var pending in unsentEvents)
			{
				var group = new RecentNaitOnlyRemovalDateGroupModel
				{
					Date = pending.EventDate,
					RemovalPendingGroup = new RecoveredNaitOnlyRemovalGroupModel(pending),
				};
				recentEvents.Add(group);
			}

			// The full-timestamp sort is followed by grouping on the local calendar day, with the
			// newest day's section first. Rows on the same local day share one section and are
			// re-sorted inside it by GetOrderedDateList.
			recentEvents = recentEvents.OrderByDescending(s => s.Date).ToList();
			var groupByDate = recentEvents.OrderByDescending(d => d.Date.ToLocalTime().Date).GroupBy(x => x.Date.ToLocalTime().Date).ToList();

			var newEvents = new List<GenericSectionModel<RecentNaitOnlyRemovalDateGroupModel>>();
			foreach (var date in groupByDate)
			{
				newEvents.Add(new GenericSectionModel<RecentNaitOnlyRemovalDateGroupModel>
				{
					Header = date.Key.GetDateTheWayEliLikesIt(),
					Items = GetOrderedDateList(date),
					HideHeader = false,
				});
			}

			// The list is replaced rather than changed in place, so a caller holding the old list
			// sees no new rows.
			RecentEvents = newEvents;

			// This counts animals, not events. It takes events whose status is not Uploaded,
			// Pending or PendingEditingUnsent, and counts their selected EIDs whose own status is
			// neither Uploaded nor Pending. For example, an EditingUnsent event with 3 selected
			// EIDs, one of them Uploaded, adds 2.
			UnsentEventsCount = uploadedEvents
				.Where(r => r.Status != EventStatus.Uploaded
							&& r.Status != EventStatus.Pending
							&& r.Status != EventStatus.PendingEditingUnsent)
				.Sum(n => n.AssociatedEids.Count(a => a.Selected && a.Status != EventStatus.Uploaded && a.Status != EventStatus.Pending));

			HasLoadedEvents = true;
			ItemsChanged?.Invoke();
		}

		private List<RecentNaitOnlyRemovalDateGroupModel> GetOrderedDateList(IGrouping<DateTime, RecentNaitOnlyRemovalDateGroupModel> date)
		{
			if (date == null)
			{
				return new List<RecentNaitOnlyRemovalDateGroupModel>();
			}

			// Within one day, rows are ordered by last-modified time, newest first, taken from
			// whichever group is set.
			return date.OrderByDescending(x => x.RemovalGroup?.LastModifiedTime ?? x.RemovalPendingGroup?.LastModifiedTime).ToList();
		}

		public void StartRemovalEvent()
		{
			// The queue step runs first: it sets the introduction flag and event type, and syncs
			// the associated-EID table for the herd's last download time.
			QueueRemovalEvent();

			// The fresh event has a new Guid, Pending status, the local creation time and an empty
			// EID list.
			_session.CurrentNaitOnlyEvent = new NaitOnlyRemovalEvent()
			{
				Id = Guid.NewGuid(),
				CreatedDate = DateTime.Now,
				EventType = NaitOnlyType.Removal,
				Status = EventStatus.Pending,
				AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
				AssociatedEids = new List<NaitOnlyAssociatedEid>()
			};
		}

        public void QueueRemovalEvent()
		{
			_session.ShouldShowNaitOnlyRemovalIntroduction = _settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Removal, _session.CurrentHerd.AnimalGroupBPNumber);
			_session.CurrentNaitOnlyEventType = NaitOnlyType.Removal;

			_dataContext.NaitOnly.SyncNaitOnlyAssociatedEIDTableWithEventBucket(_session.CurrentHerd.AnimalGroupBPNumber, _session.CurrentHerd.LastDownloaded, NaitOnlyType.Removal);
		}

		public void BeginEditEvent(RecentNaitOnlyRemovalGroupModel recentEvent)
		{
			// Clearing first stops the recovering flag and the events from an earlier edit
			// carrying into this one.
			ResetSession();

			// A sent event is not edited in place. The original is marked EditingUnsent, and a
			// Pending ghost copy is stored with its EIDs and becomes the session's current event.
			if (recentEvent.Status != EventStatus.Pending && recentEvent.Status != EventStatus.PendingEditingUnsent)
			{
				_dataContext.NaitOnly.SetStatus(recentEvent.Event, EventStatus.EditingUnsent);

				// create a modified copy of previous event, in the unsent box
				var unsentEdit = NaitOnlyRemovalEvent.CopyGhostEventFrom(recentEvent.Event, EventStatus.Pending);
				_dataContext.NaitOnly.Update(unsentEdit);
				_dataContext.NaitOnly.AddAssociatedEids(unsentEdit.AssociatedEids);

				_session.CurrentNaitOnlyEvent = unsentEdit;
			}
			else
			{
                // A pending event is edited in place. The session holds the same object as
                // recentEvent.Event, so the status change below also shows in the original
                // snapshot taken after this branch.
                _session.IsRecoveringBatch = true;
				_session.CurrentNaitOnlyEvent = recentEvent.Event;

                if (_session.CurrentNaitOnlyEvent.UnsentEditId.HasValue)
				{
                    _session.CurrentNaitOnlyEvent.Status = EventStatus.PendingEditingUnsent;
				}
			}

            _session.OriginalNaitOnlyEvent = NaitOnlyRemovalEvent.CopyFrom(recentEvent.Event);
            _session.CurrentNaitOnlyEventType = NaitOnlyType.Removal;
            _session.CurrentNaitOnlyEvent.UpdateData();
            _session.IsEditingUnsent = true;
		}
	}

	public class RecentNaitOnlyRemovalDateGroupModel
	{
		public DateTime Date { get; set; }
		public RecentNaitOnlyRemovalGroupModel RemovalGroup { get; set; }
		public RecoveredNaitOnlyRemovalGroupModel RemovalPendingGroup { get; set; }
	}

	public class RecentNaitOnlyRemovalGroupModel
	{
		public NaitOnlyRemovalEvent Event;
		public bool DateHeaderVisible = true;

		public RecentNaitOnlyRemovalGroupModel(NaitOnlyRemovalEvent removalEvent)
		{
			Event = removalEvent;
		}

		public EventStatus Status => Event.Status;

		/// <summary>
		/// Gives "1 animal" for one EID and "N animals" otherwise.
		/// </summary>
		public string AnimalSummary => $"{Event.AssociatedEids.Count()} animal{(Event.AssociatedEids.Count() == 1 ? "" : "s")}";

		/// <summary>
		/// Null when the event has no Data.
		/// </summary>
		public string RemovalTypeSummary => Event.Data?.RemovalType.Description();

		/// <summary>
		/// A missing modified time becomes MaxValue, which puts that row first in its day.
		/// </summary>
		public DateTime LastModifiedTime => Event.LastModifiedTime ?? DateTime.MaxValue;
	}

	public class RecoveredNaitOnlyRemovalGroupModel : RecentNaitOnlyRemovalGroupModel
	{
		public RecoveredNaitOnlyRemovalGroupModel(NaitOnlyRemovalEvent removalEvent) : base(removalEvent)
		{
		}
	}
}
