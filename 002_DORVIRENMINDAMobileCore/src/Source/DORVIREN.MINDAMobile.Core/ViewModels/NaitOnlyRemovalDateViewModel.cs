/*
 * Drives the date step of a NAIT-only removal, keeping the chosen date in NaitOnlyDate while the
 * event itself lives on the shared session. FirstLoad either creates a pending removal event for
 * the current herd or resets an existing event to today. Initialise then copies the event date
 * into NaitOnlyDate in local time and sets the picker range, and UpdateEvent writes the date back
 * as UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyRemovalDateViewModel : EnterEventDateViewModel
	{
		#region Properties

		public override string Title => "Date";
		public bool HasLoadedEvents { get; set; }

		private bool _isEditingHoldingPen => _session.CurrentEditHoldingPenEvent != null;
		public DateTime NaitOnlyDate { get; set; }
		protected ApplicationSettings Settings { get; set; }

		readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyRemovalDateViewModel)}";
		#endregion

		public NaitOnlyRemovalDateViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext)
		{
			Settings = settings;
		}

		public Herd CurrentHerd => _session.CurrentHerd;

		/// <summary>
		/// True when the session forces a discard on home navigation, or when the event is a
		/// removal and the removal introduction is still set to show for this herd on this device.
		/// </summary>
		public bool ShouldShowReturnHomeDiscard
		{
			get
			{
				if (_session.ForceHomeNavigationDiscard)
				{
					return true;
				}
				else if (_session.CurrentNaitOnlyEventType == NaitOnlyType.Removal && Settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Removal, _session.CurrentHerd.AnimalGroupBPNumber))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public bool CanNext => true;

		public bool ShouldShowDiscardButton
		{
			get
			{
				// The discard button shows only once at least one associated EID is marked
				// Selected, so an empty list gives false.
				if (_session.CurrentNaitOnlyEvent.AssociatedEids.Any())
				{
					return _session.CurrentNaitOnlyEvent.AssociatedEids.Where(x => x.Selected).Count() > 0;
				}
				return false;
			}
		}

		public void LoadRecentEvents()
		{
			// HasLoadedEvents is set only when a herd is selected.
			if (CurrentHerd == null)
			{
				return;
			}            

			HasLoadedEvents = true;
		}

		public void FirstLoad()
		{
			if (_session.CurrentNaitOnlyEvent != null)
			{
				_session.CurrentNaitOnlyEvent.EventDate = DateTime.Today;
			}
			else
			{
				_session.CurrentNaitOnlyEvent = new NaitOnlyRemovalEvent()
				{
					Id = Guid.NewGuid(),
					CreatedDate = DateTime.Now,
					EventType = NaitOnlyType.Removal,
					EventDate = DateTime.Today,
					Status = EventStatus.Pending,
					// Save current herd no
					AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
					AssociatedEids = new List<NaitOnlyAssociatedEid>(),
				};
			}
		}

		public override void Initialise()
		{
			if (_session.CurrentNaitOnlyEvent != null)
			{
				NaitOnlyDate = _session.CurrentNaitOnlyEvent.EventDate.ToLocalTime();
			}
			else
			{
				NaitOnlyDate = DateTime.Today;
			}

			// There is no practical lower bound. The upper bound is the last tick of today, for
			// example today at 23:59:59.9999999, so any time today can be picked but no later day.
			MinDate = DateTime.MinValue.ToLocalTime().Date;

			MaxDate = DateTime.Now.Date.AddDays(1).AddTicks(-1);
		}

		public override void UpdateEvent()
		{

			// Outside a holding pen edit, the date is stored and, for an unsent event, also
			// persisted through the NaitOnly store. A holding pen edit changes only the session
			// copy.
			if (!_isEditingHoldingPen)
			{
				_session.CurrentNaitOnlyEvent.EventDate = NaitOnlyDate.ToUniversalTime();

				if (_session.IsEditingUnsent)
				{
					_dataContext.NaitOnly.Update(_session.CurrentNaitOnlyEvent);
				}
			}
			else
			{
				if (_session.CurrentNaitOnlyEvent.EventDate != NaitOnlyDate)
				{
					_session.CurrentNaitOnlyEvent.EventDate = NaitOnlyDate.ToUniversalTime();
				}
			}
		}

		public void RemoveSavedNaitOnlyEvent()
		{
			// when date changed then hit return home, delete the pending event
			if (_session.CurrentNaitOnlyEvent.AssociatedEids.Count > 0)
			{
				_dataContext.NaitOnly.Delete(_session.CurrentNaitOnlyEvent);
			}
		}
	}
}
