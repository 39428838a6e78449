using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The summary of an EID session: the date, the animals given EIDs and their NAIT location; finishing saves
    /// the session's unsent assignments for upload.
    /// </summary>
    public class AssignEidEventSummaryViewModel : AnimalEventStepBaseViewModel<AssignEidEvent>
    {
        private List<AssignEidEvent> _events = new List<AssignEidEvent>();

        public AssignEidEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public bool IsEventDirty { get; private set; }

        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

        public bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;

        public List<AssignEidEvent> UnsentEvents => _events.Where(x => x.Status.IsUnsent()).ToList();

        private AssignEidEvent FirstEvent => _events.FirstOrDefault() ?? Event;

        public string DateLabel => "Date";

        public string DateDisplay => FirstEvent?.EventDate.ToLocalTime().GetDateTheWayEliLikesIt() ?? string.Empty;

        public string DateWarningMessage
        {
            get
            {
                if (!_events.Any(x => !x.Status.IsEditable()))
                {
                    return null;
                }

                var unsentCount = _events.Count(x => x.Status.IsEditable());
                return $"This will only update the {unsentCount} unsent EID{(unsentCount > 1 ? "s" : string.Empty)}";
            }
        }

        public string CountLabel => AnimalCount == 1 ? "Animal" : "Animals";

        public string CountDisplay => AnimalCount == 1 ? "1 animal" : $"{AnimalCount} animals";

        private int AnimalCount => EventUtils.GetApplicableEvents(_events).Sum(x => x.AssociatedAnimals.Count);

        public string LocationLabel => "NAIT location";

        public string LocationDisplay
        {
            get
            {
                var number = FirstEvent?.Data.NaitDestinationNumber;
                if (number == null)
                {
                    return TapToRecordText;
                }
                var name = FirstEvent.Data.NaitDestinationName;
                return string.IsNullOrWhiteSpace(name) ? number.ToString() : $"{number}\n{name}";
            }
        }

        public string ReasonLabel => "Replacement reason";

        public string ReasonDisplay => FirstEvent?.Data.ReplacementReason?.Description?.HumanReadableString() ?? string.Empty;

        public string AddAnotherLabel => "Add another EID";

        public string DeleteLabel => "Delete this EID session";

        public string NaitEnrolledMessage
        {
            get
            {
                if (!_session.NaitEnrolled)
                {
                    return null;
                }

                var count = UnsentEvents.Count;
                return $"By finishing this event, you acknowledge that DORVIREN will be submitting {count} NAIT EID {(count == 1 ? "event" : "events")} to NAIT";
            }
        }

        public void Initalise()
        {
            RefreshEventCache();
        }

        public void RefreshEventCache()
        {
            _events = IsEditingHoldingPen
                ? new List<AssignEidEvent> { _session.CurrentEvent as AssignEidEvent }
                : _session.CurrentEventBatch?.GetEventsAsType<AssignEidEvent>() ?? new List<AssignEidEvent>();
        }

        public void CheckIfUnsentEventIsDirty()
        {
            if (_session.IsRecoveringBatch)
            {
                IsEventDirty = false;
                return;
            }
            IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
        }

        private bool IsUnsentEventDirty()
        {
            UnsentEvents.ForEach(e => e.UpdateData());

            if (IsEditingHoldingPen)
            {
                var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<AssignEidEvent>(_session.HoldingPenReferenceData);
                return Event.EventDate.Ticks != originalEvent.EventDate.Ticks ||
                       Event.DataRaw != originalEvent.DataRaw ||
                       !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey));
            }

            return _dataContext.AnimalEvents.IsUnsentEventDirty(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds);
        }

        public void CompleteEvent()
        {
            RefreshEventCache();
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.AssignEid, "Event animal count", UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());

            UnsentEvents.ForEach(e => e.UpdateData());
            _dataContext.AnimalEvents.CompleteEvents(UnsentEvents);
            _dataContext.AnimalEvents.AddAssociatedCows(UnsentEvents.SelectMany(x => x.AssociatedAnimals));
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;

            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{EventCategory.AssignEid}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != AddEventStatus.None)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{EventCategory.AssignEid}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.AssignEid, "finish");
            }

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.AssignEid);
        }

        public void UpdateUnsentEvent()
        {
            RefreshEventCache();
            UnsentEvents.ForEach(e => e.UpdateData());
            _dataContext.AnimalEvents.UpdateUnsentEvent(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds);
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }

        public void UpdateHoldingPenEvent()
        {
            if (!IsEventDirty)
            {
                return;
            }

            Event.UpdateData();
            _session.CurrentEditHoldingPenEvent.UpdateWithChangesFromEvent(Event);
            _session.CurrentEditHoldingPenEvent.UploadStatus = HoldingPenUploadStatus.ReadyForUpload;
            _dataContext.HoldingPen.UpdateEvent(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage = true;
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
        }

        public void CancelUnsentEdit()
        {
            if (!_session.IsRecoveringBatch)
            {
                RemoveCurrentSavedBatch(DeleteType.Soft);
            }
            _dataContext.AnimalEvents.CancelUnsentEdit(_session.CurrentEventBatch.OriginalEditableEventIds);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }

        public void DeleteEvent()
        {
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
            ResetAddEventFromPreviousActivityOnDeleteEvent();
        }

        public void DeleteUnsentEvent()
        {
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _dataContext.AnimalEvents.DeleteEvents(_session.CurrentEventBatch.OriginalEditableEventIds);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }

        public void TrackSummaryEdit(string fieldEdited)
        {
            if (IsEditingHoldingPen)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Assign EID edit", fieldEdited);
                return;
            }
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.AssignEid, "Summary edit", fieldEdited);
        }

        public DialogContent CancelEditConfirmationDialog => new DialogContent
        {
            Title = "Discard changes",
            Message = "Are you sure you want to discard your changes?",
            PositiveButtonText = "Discard",
            NegativeButtonText = "Cancel"
        };

        public DialogContent DeleteConfirmationDialog
        {
            get
            {
                var count = UnsentEvents.Count;
                return new DialogContent
                {
                    Title = "Delete session",
                    Message = $"This will delete {(count > 2 ? $"all {count}" : $"{count}")} unsent EID{(count > 1 ? "s" : string.Empty)} assigned this session.",
                    PositiveButtonText = "Delete",
                    NegativeButtonText = "Cancel"
                };
            }
        }
    }
}
