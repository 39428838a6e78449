/*
 * Backs the summary step of a NAIT movement event by turning the session's event into label,
 * display text and row index values for a summary table. It also chooses which notice to show. It
 * then ends the flow in one of several ways: completing a new event, saving or cancelling an edit
 * to an unsent event, deleting, or writing changes back to a holding pen record. IsEventDirty must
 * be set by CheckIfUnsentEventIsDirty before UpdateHoldingPenEvent will save anything.
 */
using System;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitMovementEventSummaryViewModel : AnimalEventStepBaseViewModel<NaitMovementEvent>
	{
		public bool IsEventDirty { get; private set; }

		public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

		public bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;

		public string NaitMessage
		{
			// The same-location text is shown only when both location numbers are recorded and
			// equal; otherwise the submission acknowledgement is shown.
			get
			{
				if (!_sameNaitLocations)
				{
					return _sendNaitMessage;
				}
				return _sameNaitLocationMessage;
			}
		}

		string _sameNaitLocationMessage
		{
			get
			{
				return "This NAIT event will not be sent to NAIT as you have selected the same from & to NAIT location";
			}
		}

		string _sendNaitMessage
		{
			get
			{
				// CountDisplay is the animal count, so 1 gives "1 NAIT Movement event to NAIT" and
				// 3 gives "3 NAIT Movement events to NAIT".
				return $"By finishing this event, you acknowledge that DORVIREN will be submitting {CountDisplay} NAIT Movement {(CountDisplay == "1" ? "event to NAIT" : "events to NAIT")}";
			}
		}

		bool _sameNaitLocations
		{
			get
			{
				// If either number is missing, the locations are never treated as the same.
				if (Event.Data.NaitCurrentLocationNumber == null) return false;
				if (Event.Data.NaitDestinationNumber == null) return false;
				if (Event.Data.NaitCurrentLocationNumber.Value == Event.Data.NaitDestinationNumber.Value) return true;
				return false;
			}
		}

		string CountDisplay
		{
			get
			{
				return Event.AssociatedAnimals.Count.ToString();
			}
		}

		public NaitMovementEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings) { }

		public int MaximumTableRows = 4;

		public string Title => "Summary";

		public EventType EventType => Event.EventType;

		public string DateLabel => "Date";

		public string DateDisplay => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

		public int DateIndex => 0;

		public string AnimalLabel => "Animal";

		public string AnimalDisplay
		{
			get
			{
				// Any count other than one, including zero, is shown as a number, e.g. "0 animals"
				// or "5 animals".
				if (Event.AssociatedAnimals.Count == 1)
				{
					return Event.AssociatedAnimals[0].AnimalDisplayID;
				}

				return $"{Event.AssociatedAnimals.Count} animals";
			}
		}

		public int AnimalIndex => 1;

		public string MovementTypeLabel => "Type";

		public string MovementTypeDisplay => Event.Data.NaitMovementType.HasValue ? Event.Data.NaitMovementType.Description() : TapToRecordText;

		public int MovementTypeIndex => 2;

		public string NaitCurrentLocationLabel => "From NAIT location";

		public string NaitCurrentLocationDisplay
		{
			get
			{
				if (Event.Data.NaitCurrentLocationNumber == null)
					return TapToRecordText;

				// Location number 1 shows only its name. Other numbers show the number, with the
				// name on a second line if it is not blank, e.g. 2 and "Home" give "2\nHome".
				if (Event.Data.NaitCurrentLocationNumber == 1)
					return Event.Data.NaitCurrentLocationName;

				var retStr = Event.Data.NaitCurrentLocationNumber.ToString() ?? string.Empty;
				if (!string.IsNullOrWhiteSpace(Event.Data.NaitCurrentLocationName))
					retStr += "\n" + Event.Data.NaitCurrentLocationName;
				return retStr;
			}
		}

		public int NaitCurrentLocationIndex => 3;

		public string NaitDestinationLabel => "Destination NAIT location";

		public string NaitDestinationDisplay
		{
			get
			{
				if (Event.Data.NaitDestinationNumber == null)
					return TapToRecordText;

				var retStr = Event.Data.NaitDestinationNumber.ToString() ?? string.Empty;
				if (!string.IsNullOrWhiteSpace(Event.Data.NaitDestinationName))
					retStr += "\n" + Event.Data.NaitDestinationName;
				return retStr;
			}
		}

		/// <summary>
		/// Tied to MaximumTableRows, so with the default of 4 this row follows rows 0 to 3.
		/// Changing that public field moves this row.
		/// </summary>
		public int NaitDestinationIndex => MaximumTableRows;
		public void CheckIfUnsentEventIsDirty()
		{
			// Outside holding pen editing, a dirty result sticks: once true, it stays true even if
			// the edits are undone. In holding pen editing, it is recomputed from scratch on each
			// call.
			IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
		}

		bool IsUnsentEventDirty()
		{

			// UpdateData runs first, as it does before each save in this class, so the comparison
			// works on updated data.
			Event.UpdateData();
			if (_session.CurrentEditHoldingPenEvent != null)
			{
				var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<NaitMovementEvent>(_session.HoldingPenReferenceData);

				// The event counts as dirty if the date differs by even one tick, the raw data
				// string differs, or the animal keys differ in value or order. The same animals in
				// a new order count as a change.
				if (Event.EventDate.Ticks != originalEvent.EventDate.Ticks ||
					Event.DataRaw != originalEvent.DataRaw ||
					   !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey)))
					return true;
				return false;
			}

			return _dataContext.AnimalEvents.IsUnsentEventDirty(Event);
		}

		public void UpdateUnsentEvent()
		{
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitMovement, "Event animal count", Event.AssociatedAnimals.Count.ToString());

			Event.UpdateData();
			_dataContext.AnimalEvents.UpdateUnsentEvent(Event);
			_session.IsEditingUnsent = false;
		}

		public void UpdateHoldingPenEvent()
		{
			// Nothing is written unless IsEventDirty was set true beforehand.
			if (!IsEventDirty)
				return;


			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitMovement, "Event animal count", Event.AssociatedAnimals.Count.ToString());

			Event.UpdateData();
			_session.CurrentEditHoldingPenEvent.UpdateWithChangesFromEvent(Event);
			_session.CurrentEditHoldingPenEvent.UploadStatus = HoldingPenUploadStatus.ReadyForUpload;
			_dataContext.HoldingPen.UpdateEvent(_session.CurrentEditHoldingPenEvent);

			// A fresh one-event batch replaces the session's detail batch, with its first event
			// flagged as edited on the detail page.
			_session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(_session.CurrentEditHoldingPenEvent);
			_session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage = true;
		}

		public void CompleteEvent()
		{
			// With no event, or no animals, nothing is completed or logged.
			if (Event == null || Event.AssociatedAnimals.Count == 0) return;

			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitMovement, "Event animal count", Event.AssociatedAnimals.Count.ToString());

			Event.UpdateData();
			_dataContext.AnimalEvents.CompleteEvent(Event);
			_dataContext.AnimalEvents.AddAssociatedCows(Event.AssociatedAnimals);
			// Event is cleared right after saving, so the branches below depend only on settings
			// and session.
			Event = null;

			// Herd audit takes precedence. Lookup is credited only while an add-event status is
			// active; otherwise the finish is logged under NAIT movement alone.
			if (IsEventFromHerdAudit)
			{
				TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{EventCategory.NaitMovement}", "finish");
			}
			else if (IsEventFromLookup && _session.AddEventStatus != AddEventStatus.None)
			{
				TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{EventCategory.NaitMovement}", "finish");
			}
			else
			{
				TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitMovement, "finish");
			}

			ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.NaitMovement, true);
		}

		public void CancelUnsentEdit()
		{
			_dataContext.AnimalEvents.CancelUnsentEdit(Event);
			Event = null;
			_session.IsEditingUnsent = false;
		}

		public void DeleteEvent()
		{
			// Only clears the in-memory event and resets the add-event flow. Unlike
			// DeleteUnsentEvent, it removes nothing from the data context.
			Event = null;
			ResetAddEventFromPreviousActivityOnDeleteEvent();
		}

		public void DeleteUnsentEvent()
		{
			_dataContext.AnimalEvents.Delete(Event);
			_session.IsEditingUnsent = false;
			Event = null;
		}

		public void TrackSummaryEdit(string fieldEdited)
		{
			if (IsEditingHoldingPen)
			{
				TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Nait movement edit", fieldEdited);
				return;
			}

			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitMovement, "Summary edit", fieldEdited);
		}

		public string DeleteLabel => "Delete this movement";

		public DialogContent DeleteConfirmationDialog => new DialogContent
		{
			Title = "Delete movement",
			Message = "Are you sure you want to delete this movement?",
			PositiveButtonText = "Delete",
			NegativeButtonText = "Cancel"
		};

		public DialogContent CancelEditConfirmationDialog => new DialogContent
		{
			Title = "Discard changes",
			Message = "Are you sure you want to discard your changes?",
			PositiveButtonText = "Discard",
			NegativeButtonText = "Cancel"
		};

		private int? _defaultNAITLocation
		{
			get
			{
				// Without holding pen reference data, the default comes from the current herd's
				// NAIT details; otherwise it comes from the reference data.
				return _session.HoldingPenReferenceData == null ?
					_dataContext.NaitDetails.GetForHerd(_session.CurrentHerd.AnimalGroupBPNumber).DefaultNaitLocation :
					_session.HoldingPenReferenceData?.NaitDetails.DefaultNaitLocation;
			}
		}

		public bool ShouldShowPICAMessage
		{
			get
			{
				var currentLoc = Event.Data.NaitCurrentLocationNumber;
				// Also true when there is no default (null), e.g. from 5 against default 3, or 5
				// against null.
				return currentLoc != null && currentLoc != _defaultNAITLocation;
			}
		}

		public string PICAMessage => "The NAIT number you have advised the animals are moving from is not the opted in NAIT number for your MINDA herd. Please ensure the PICA of this NAIT number has given permission for DORVIREN to notify NAIT of this movement";

	}
}
