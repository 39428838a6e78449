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
    /// The summary of a liveweight session: the date, the average weight and the animals weighed; finishing saves
    /// the session's unsent weights for upload.
    /// </summary>
    public class LiveweightEventSummaryViewModel : AnimalEventStepBaseViewModel<LiveweightEvent>
    {
        public LiveweightEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public bool IsEventDirty { get; private set; }

        public string Title => "Summary";

        public string DateLabel => "Date";

        public string AnimalLabel => "Animal";

        public string DeleteLabel => "Delete this weighing session";

        public string AddAnotherLabel => "Add another weight";

        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

        public bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;

        public List<LiveweightEvent> Events => !IsEditingHoldingPen
            ? _session.CurrentEventBatch.GetEventsAsType<LiveweightEvent>()
            : new List<LiveweightEvent> { _session.CurrentEvent as LiveweightEvent };

        public List<LiveweightEvent> UnsentEvents => Events.Where(x => x.Status.IsUnsent()).ToList();

        private List<LiveweightEvent> ApplicableEvents => EventUtils.GetApplicableEvents(Events);

        public string DateDisplay => Events.FirstOrDefault()?.EventDate.ToLocalTime().GetDateTheWayEliLikesIt() ?? string.Empty;

        public string DateWarningMessage
        {
            get
            {
                if (!Events.Any(x => !x.Status.IsEditable()))
                {
                    return null;
                }

                var savedCount = Events.Count(x => x.Status.IsEditable());
                return $"This will only update the {savedCount} unsent weight{(savedCount > 1 ? "s" : string.Empty)}";
            }
        }

        public string WeightLabelDisplay => IsEditingHoldingPen ? "Weight" : "Average weight";

        public string AverageDisplay => ApplicableEvents.Any() ? $"{ApplicableEvents.Average(e => e.Data.Weight):N1} kg" : string.Empty;

        public string CountDisplay
        {
            get
            {
                var count = ApplicableEvents.Sum(e => e.AssociatedAnimals.Count);
                return count == 1 ? "1 animal" : $"{count} animals";
            }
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
                var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<LiveweightEvent>(_session.HoldingPenReferenceData);
                return Event.EventDate.Ticks != originalEvent.EventDate.Ticks ||
                       Event.DataRaw != originalEvent.DataRaw ||
                       !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey));
            }

            return _dataContext.AnimalEvents.IsUnsentEventDirty(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds);
        }

        public void CompleteEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Liveweight, "Event animal count", UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());

            UnsentEvents.ForEach(e => e.UpdateData());
            _dataContext.AnimalEvents.CompleteEvents(UnsentEvents);
            _dataContext.AnimalEvents.AddAssociatedCows(UnsentEvents.SelectMany(x => x.AssociatedAnimals));
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;

            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{EventCategory.Liveweight}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != default)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{EventCategory.Liveweight}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Liveweight, "finish");
            }

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Liveweight);
        }

        public void UpdateUnsentEvent()
        {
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

            UnsentEvents.ForEach(e =>
            {
                e.UpdateData();
                _session.CurrentEditHoldingPenEvent.UpdateWithChangesFromEvent(e);
            });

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
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Liveweight edit", fieldEdited);
                return;
            }
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Liveweight, "Summary edit", fieldEdited);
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
                var count = UnsentEvents.Sum(e => e.AssociatedAnimals.Count);
                return new DialogContent
                {
                    Title = "Delete session",
                    Message = $"This will delete {(count > 2 ? $"all {count}" : $"{count}")} unsent weight{(count > 1 ? "s" : string.Empty)} entered this session.",
                    PositiveButtonText = "Delete",
                    NegativeButtonText = "Cancel"
                };
            }
        }
    }
}
