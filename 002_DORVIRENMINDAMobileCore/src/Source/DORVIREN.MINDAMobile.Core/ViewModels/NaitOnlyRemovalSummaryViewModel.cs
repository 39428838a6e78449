/*
 * Builds the summary screen for a NAIT-only removal from the session's current event, read as a
 * removal event. SummaryList decides which rows appear and in what order, and each Index property
 * finds its row by label in that list, so the labels and the list must stay in step. The display
 * properties format the event data, while NaitMessage and the PICA flag explain how NAIT will
 * treat the movement. The actions complete the event, or compare and restore a holding pen edit
 * against the original rebuilt from the session.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyRemovalSummaryViewModel : NaitOnlySummaryViewModel
	{
		readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyRemovalSummaryViewModel)}";

		public NaitOnlyRemovalSummaryViewModel(ApplicationSettings settings, DataContext dataContext) : base(settings, dataContext)
		{
			// Reference data for the current herd is loaded on construction, so a current herd
			// must be set before this view model is created.
			ReferenceDataHelper.Load(_session.CurrentHerd.AnimalGroupBPNumber);
		}

		public NaitOnlyRemovalEvent NaitRemovalEvent => Event as NaitOnlyRemovalEvent;
		/// <summary>
		/// Null when the session has no holding pen reference data.
		/// </summary>
		private int? _defaultNAITLocation => _session.HoldingPenReferenceData?.NaitDetails.DefaultNaitLocation;

		public override string NaitMessage
		{
			get
			{
				// The checks run in order. A destination location of 1 wins, even for a died
				// removal. Matching from and destination locations count only when the removal is
				// not a death. Otherwise the base message is used.
				if (NaitRemovalEvent.Data.NaitDestinationLocationNumber == 1)
				{
					return "This NAIT event will not be sent to NAIT as you have selected the Accredited entity";
				} 
				else if (NaitRemovalEvent.Data.RemovalType != RemovalType.Died && NaitRemovalEvent.Data.NaitLocationNumber == NaitRemovalEvent.Data.NaitDestinationLocationNumber)
				{
					return "This NAIT event will not be sent to NAIT as you have selected the same from & to NAIT location";
				}
				else
				{
					return base.NaitMessage;
				}
			}
		}

		public bool ShouldShowPICAMessage
		{
			get
			{
				// With no from location there is no message. Otherwise any location other than the
				// holding pen default shows it, including when there is no default; for example,
				// location 5 against a null default gives true.
				if (NaitRemovalEvent.Data.NaitLocationNumber == null)
				{
					return false;
				}

				return NaitRemovalEvent.Data.NaitLocationNumber != _defaultNAITLocation;
			}
		}

		public string PICAMessage
		{
			get
			{
				return "The NAIT number you have advised the animals are moving from is not the opted in NAIT number for your MINDA herd. Please ensure the PICA of this NAIT number has given permission for DORVIREN to notify NAIT of this movement";
			}
		}

		public override List<string> SummaryList
		{
			get
			{
				var list = new List<string>();

				list.Add(TypeLabel);

				list.Add(DateLabel);

				list.Add(AnimalLabel);

				// A died removal lists Type, Date, Animal, Disposal method, then From NAIT
				// location. Any other type lists Type, Date, Animal, From NAIT location, then
				// Destination NAIT location.
				if (NaitRemovalEvent.Data.RemovalType == RemovalType.Died)
				{
					list.Add(DisposalLabel);
					list.Add(NaitOnlyLocationLabel);
				}
				else
				{
					list.Add(NaitOnlyLocationLabel);
					list.Add(NaitOnlyDestinationLocationLabel);
				}

				return list;

			}
		}

		public bool CanEditDiedType => IsEditingHoldingPen && IsDiedEvent && EnrolledInNait;

		public bool EnrolledInNait => _session.NaitEnrolled;

		public bool IsDiedEvent => NaitRemovalEvent.Data.RemovalType == RemovalType.Died;

		public string TypeLabel
		{
			get
			{
				return "Type";
			}
		}

		public string TypeDisplay
		{
			get
			{
				if (IsDiedEvent)
				{
					// For a death, this reads as the removal type, a dash, then the readable died
					// type description.
					return $"{NaitRemovalEvent.Data.RemovalType} - {NaitRemovalEvent.Data.DiedType.Description.HumanReadableString()}";
				}
				else
				{
					return $"{NaitRemovalEvent.Data.RemovalType}";

				}
			}
		}

		public int TypeIndex => SummaryList.IndexOf(TypeLabel);

		public override string DateLabel
		{
			get
			{
				return "Date";
			}
		}

		public override string DateDisplay
		{
			get
			{
				return Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
			}
		}

		public override string NaitOnlyLocationLabel
		{
			get
			{
				return "From NAIT location";
			}
		}

		public string NaitOnlyDestinationLocationLabel
		{
			get
			{
				return "Destination NAIT location";
			}		
		}

		public string NaitOnlyDestinationLocationDisplay => GetNaitDestinationFromEvent();

		/// <summary>
		/// IndexOf returns -1 when the row is absent, for example the destination row for a died
		/// removal or the disposal row for any other removal type.
		/// </summary>
		public int NaitOnlyDestinationLocationIndex => SummaryList.IndexOf(NaitOnlyDestinationLocationLabel);

		public string DisposalLabel
		{
			get
			{
				return "Disposal method";
			}
		}

		public string DisposalDisplay
		{
			get
			{
				if (NaitRemovalEvent.Data.RemovalType == RemovalType.Died)
				{
					// Falls back to the tap-to-record prompt when there is no disposal method,
					// when its description is empty, or when the removal is not a death.
					if (!string.IsNullOrEmpty(NaitRemovalEvent.Data.DisposalMethod?.Description))
					{
						return NaitRemovalEvent.Data.DisposalMethod.Description.HumanReadableString();
					}
					else
					{
						return TapToRecordText;
                    }
				}
				
				return TapToRecordText;

			}
		}

		public int DisposalIndex => SummaryList.IndexOf(DisposalLabel);

		#region Actions

		public override void CompleteEvent()
		{
			// The log entry is recorded before completing, then the introduction setting is
			// updated. The session is cleared last, because every earlier step reads the current
			// event and herd from it.
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, $"Finish {_session.CurrentNaitOnlyEventType.Description()}", $"{_session.CurrentNaitOnlyEvent.AssociatedEids.Count} animals");
			_dataContext.NaitOnly.CompleteEvent(_session.CurrentNaitOnlyEvent);

			// The introduction flag is rewritten only while it is still on, using the session's
			// ShouldShowNaitOnlyRemovalIntroduction value.
			if (_settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Removal, _session.CurrentHerd.AnimalGroupBPNumber))
			{
				_settings.SetShowNaitOnlyIntroductionForHerdAndDevice(_session.ShouldShowNaitOnlyRemovalIntroduction, NaitOnlyType.Removal, _session.CurrentHerd.AnimalGroupBPNumber);
			}

			// empty session
			ClearNaitOnlySession();
		}

		protected override bool IsHoldingPenEditDirty()
		{
			// The edit is dirty when the date, removal type, died type value, from location or
			// ordered EID list differ from the original. When those are all equal, a changed
			// destination counts only for Culled or Sold, and a changed disposal method counts
			// only for Died.
			var updatedEvent = Event as NaitOnlyRemovalEvent;
			var oldEvent = _session.CurrentEditHoldingPenEvent.ToNaitOnlyEvent<NaitOnlyRemovalEvent>(_session.HoldingPenReferenceData);

			// Date and animals unchanged
			if (updatedEvent.EventDate == oldEvent.EventDate &&
				// Event type
				updatedEvent.Data.RemovalType == oldEvent.Data.RemovalType &&
				// Died type
				updatedEvent.Data.DiedType?.Value == oldEvent.Data.DiedType?.Value &&
				// NAIT location
				updatedEvent.Data.NaitLocationNumber == oldEvent.Data.NaitLocationNumber &&
				Event.AssociatedEids.Select(a => a.EID).SequenceEqual(oldEvent.AssociatedEids.Select(a => a.EID)))
			{
				if ((updatedEvent.Data.RemovalType == RemovalType.Culled || updatedEvent.Data.RemovalType == RemovalType.Sold) &&
					updatedEvent.Data.NaitDestinationLocationNumber != oldEvent.Data.NaitDestinationLocationNumber)
				{
					return true;
				}

				if (updatedEvent.Data.RemovalType == RemovalType.Died && updatedEvent.Data.DisposalMethod?.Value != oldEvent.Data.DisposalMethod?.Value)
				{
					return true;
				}

				return false;
			}
			return true;
		}

		public override void RestoreHoldingPenEvent()
		{
			var oldEvent = _session.CurrentEditHoldingPenEvent.ToNaitOnlyEvent<NaitOnlyRemovalEvent>(_session.HoldingPenReferenceData);

			// Animals restore
			if (!Event.AssociatedEids.Select(a => a.EID).SequenceEqual(oldEvent.AssociatedEids.Select(a => a.EID)))
			{
				// Only the first EID of the edited list and of the original list is passed to
				// restore, and only when the two EID sequences differ.
				_dataContext.NaitOnly.RestoreAssociatedEidForRemoval(Event.AssociatedEids.First(), oldEvent.AssociatedEids.First());
			}
		}

		#endregion

		#region EditHoldingPenDelete Implementation

		public override DialogContent DeleteConfirmationDialog
		{
			get
			{
				return new DialogContent
				{
					Title = "Delete removal",
					Message = "Are you sure you want to delete this removal?",
					PositiveButtonText = "Delete",
					NegativeButtonText = "Cancel",
				};
			}
		}

		#endregion

	}
}
