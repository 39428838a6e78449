/*
 * Backs the summary step of a pregnancy diagnosis session. It reads the current events from the
 * shared session, either a single holding pen event or the current event batch, and derives
 * display text, totals and per-diagnosis breakdowns from them. ReloadSummaryDataFromSession fills
 * the two public lists that Count and the breakdown read, so it must run before those are shown.
 * The finishing actions (complete, update unsent, update holding pen, cancel, delete) persist or
 * discard the events through the data context, remove the saved batch and then clear the session
 * batch.
 */
using System;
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
    public class PregnancyDiagnosisEventSummaryViewModel : AnimalEventStepBaseViewModel<PregnancyDiagnosisEvent>
    {
        public List<PregnancyDiagnosisEvent> ApplicableEvents = new();
        public List<PregnancyDiagnosisAggregateModel> AggregateList = new();

        public PregnancyDiagnosisEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(
            dataContext, settings) { }

        public bool IsEventDirty { get; private set; }
        public string Title => "Summary";
        public string DateLabel => "Date";
        /// <summary>
        /// Takes the date of the first event only. It is empty when there are no events, or when
        /// Events itself is null.
        /// </summary>
        public string DateDisplay => Events?.FirstOrDefault()?.EventDate.ToLocalTime().GetDateTheWayEliLikesIt() ?? string.Empty;

        public string DateWarningMessage
        {
            get
            {
                // The warning appears only if at least one event is no longer editable. For
                // example, 2 editable and 1 sent gives "This will only update the 2 unsent
                // diagnoses".
                var unsent = Events.Count(x => x.Status.IsEditable());
                var hasSent = Events.Any(x => !x.Status.IsEditable());
                if (!hasSent)
                    return null;
                return $"This will only update the {unsent} unsent diagnos{(unsent > 1 ? "es" : "is")}";
            }
        }

        public string AssessorLabel => "Assessor";

        private string AssessorValue
        {
            get
            {
                var values = Events
                    .GroupBy(x => x.Data.Assessor)
                    .Where(x => !string.IsNullOrEmpty(x.Key))
                    .Select(x => x.Key)
                    .ToList();
                return values.Any() ? string.Join(", ", values) : null;
            }
        }

        public string AssessorDisplay
        {
            get
            {
                // Lists distinct non-empty assessors in the order they first appear, such as "A,
                // B". It returns null when no event has an assessor.
                var values = Events
                    .GroupBy(x => x.Data.Assessor)
                    .Where(x => !string.IsNullOrEmpty(x.Key))
                    .Select(x => x.Key)
                    .ToList();
                return values.Any() ? string.Join(", ", values) : null;
            }
        }

        /// <summary>
        /// Uses the singular label for both 0 and 1.
        /// </summary>
        public string CountLabel => Count <= 1 ? "Animal recorded" : "Animals recorded";

        /// <summary>
        /// Counts animals across all applicable events, not events. It stays 0 until
        /// ReloadSummaryDataFromSession has filled ApplicableEvents.
        /// </summary>
        public int Count => ApplicableEvents?.Sum(e => e.AssociatedAnimals.Count) ?? 0;
        public string CountDisplay => Count.ToString();
        
        /// <summary>
        /// In holding pen edit mode this is a one-item list built from the session's current event.
        /// Otherwise it is every pregnancy diagnosis event in the current batch.
        /// </summary>
        public List<PregnancyDiagnosisEvent> Events => IsEditingHoldingPen
            ? new List<PregnancyDiagnosisEvent> { _session.CurrentEvent as PregnancyDiagnosisEvent }
            : _session.CurrentEventBatch.GetEventsAsType<PregnancyDiagnosisEvent>();
        public List<PregnancyDiagnosisEvent> UnsentEvents => Events.Where(x => x.Status.IsUnsent()).ToList();
        public string DiagnosisLabel => "Diagnosis";
        public string AnimalLabel => "Animal";
        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;
        public bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;


        public void ReloadSummaryDataFromSession()
        {
            ApplicableEvents = EventUtils.GetApplicableEvents(Events);
            // Groups by diagnosis, sorted by diagnosis value. The count in each group is the
            // number of events, and the percentage is taken against all applicable events.
            // Midpoints round to even, so 3 of 8 (37.5) becomes 38 and 5 of 8 (62.5) becomes 62,
            // and the totals need not add to 100. With no applicable events there are no groups,
            // so the division never runs.
            AggregateList = ApplicableEvents
                .GroupBy(x => x.Data.Diagnosis)
                .OrderBy(x => x.Key)
                .Select(x => new PregnancyDiagnosisAggregateModel
                {
                    AnimalCount = x.Count(),
                    Diagnosis = x.Key,
                    PercentageOfAnimals = (int)Math.Round(100 * ((decimal)x.Count()) / ApplicableEvents.Count,
                        MidpointRounding.ToEven)
                })
                .ToList();
        }

        public void CheckIfUnsentEventIsDirty()
        {
            // A recovered batch never counts as dirty.
            if (_session.IsRecoveringBatch)
            {
                IsEventDirty = false;
                return;
            }

            // Outside holding pen editing, a dirty flag stays set once raised. In holding pen
            // editing it is recalculated on every call.
            IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
        }

        private bool IsUnsentEventDirty()
        {
            // Each unsent event is refreshed with UpdateData before the comparison reads DataRaw.
            UnsentEvents.ForEach(e => e.UpdateData());
            if (_session.CurrentEditHoldingPenEvent != null)
            {
                //compare pregnancy diagnosis event - date, data and animals
                var mostRecentHPEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<PregnancyDiagnosisEvent>(_session.HoldingPenReferenceData);
                // Any difference in date ticks, raw data or the order of animal keys counts as a
                // change. SequenceEqual is order-sensitive, so reordering the same animals also
                // reports dirty.
                if (Event.EventDate.Ticks != mostRecentHPEvent.EventDate.Ticks || 
                    Event.DataRaw != mostRecentHPEvent.DataRaw ||
                    !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(mostRecentHPEvent.AssociatedAnimals.Select(a => a.AnimalKey)))
                {
                    return true;
                }
                return false;
            }
            // Without a holding pen event, the check is against the stored originals of the
            // batch's editable event ids.
            return _dataContext.AnimalEvents.IsUnsentEventDirty(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds);
        }

        public void UpdateUnsentEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis,
                "Event animal count",
                 UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());

            UnsentEvents.ForEach(e => e.UpdateData());
            // The batch ids are read here, before CurrentEventBatch is cleared at the end of the
            // method.
            _dataContext.AnimalEvents.UpdateUnsentEvent(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds);
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }

        public void UpdateHoldingPenEvent()
        {
            // Relies on CheckIfUnsentEventIsDirty having run first. Otherwise the flag may be
            // stale and the update may be skipped.
            if (!IsEventDirty)
                return;

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis,
                "Event animal count",
                UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());

            UnsentEvents.ForEach(e =>
            {
                e.UpdateData();
                _session.CurrentEditHoldingPenEvent.UpdateWithChangesFromEvent(e);
            });
            // The merged holding pen event is marked ready for upload before it is saved.
            _session.CurrentEditHoldingPenEvent.UploadStatus = HoldingPenUploadStatus.ReadyForUpload;
            _dataContext.HoldingPen.UpdateEvent(_session.CurrentEditHoldingPenEvent);

            //make sure we're adding these edits to the same batch that will return them back to holding pen
            _session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage = true;

            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
        }

        public void CompleteEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis,
                "Event animal count",
                 UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());

            UnsentEvents.ForEach(e => e.UpdateData());

            // The animals of the completed events are also recorded as associated cows.
            _dataContext.AnimalEvents.CompleteEvents(UnsentEvents);
            _dataContext.AnimalEvents.AddAssociatedCows(UnsentEvents.SelectMany(x => x.AssociatedAnimals));

            RemoveCurrentSavedBatch(DeleteType.Hard);
            // Herd audit takes precedence for the finish record. Lookup is used only when the
            // event was not added in Create mode, and every other case is recorded under pregnancy
            // diagnosis.
            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit,
                    $"{EventCategory.PregnancyDiagnosis}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != AddEventStatus.Create)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup,
                    $"{EventCategory.PregnancyDiagnosis}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis, "finish");
            }
            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.PregnancyDiagnosis);
            _session.CurrentEventBatch = null;
        }

        public void CancelUnsentEdit()
        {
            // A recovered batch keeps its saved copy. Otherwise the saved batch is soft-deleted.
            if (!_session.IsRecoveringBatch)
            {
                RemoveCurrentSavedBatch(DeleteType.Soft);
            }
            // The original editable ids must be read before CurrentEventBatch is set to null on
            // the next line.
            _dataContext.AnimalEvents.CancelUnsentEdit(_session.CurrentEventBatch.OriginalEditableEventIds);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }

        public void DeleteEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis,
                "Deleted unsaved events from summary",
                UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());
            ResetAddEventFromPreviousActivityOnDeleteEvent();
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
        }

        public void DeleteUnsentEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis,
                "Deleted " + (_session.IsRecoveringBatch ? "recovered" : "edited") + " events from summary",
                UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());
            RemoveCurrentSavedBatch(DeleteType.Hard);
            // The original editable ids are deleted from the data context after the saved batch is
            // hard-deleted, and before the batch reference is dropped.
            _dataContext.AnimalEvents.DeleteEvents(_session.CurrentEventBatch.OriginalEditableEventIds);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }


        public string AddAnotherLabel => "Add another PD";

        public void AddAnother()
        {
            // Carries the date, group number and assessor over from the previous event. Everything
            // else is new: a fresh id, status ReadyForUpload and no animals.
            var eventDate = Event.EventDate;
            var cpNumber = Event.AnimalGroupBPNumber;
            var assessor = Event.Data.Assessor;
            Event = new PregnancyDiagnosisEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = eventDate,
                EventType = EventType.PregnancyDiagnosis,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = cpNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
            // The assessor is set after construction on the new event's Data object, because the
            // initializer cannot reach a nested property.
            Event.Data.Assessor = assessor;
        }

        public void TrackSummaryEdit(string fieldEdited)
        {
            // Holding pen edits are recorded under the holding pen category with a combined label,
            // and normal edits under pregnancy diagnosis.
            if (IsEditingHoldingPen)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, EventCategory.PregnancyDiagnosis.Description() + " edit", fieldEdited);
                return;
            }
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis, "Summary edit", fieldEdited);
        }

        public void TrackAnimalBreakdownView(PregnancyDiagnosis? filterDiagnosis)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis,
                "Summary breakdown view", filterDiagnosis.HasValue ? filterDiagnosis.Value.Description() : null);
        }

        public string DeleteLabel => "Delete this PD session";

        public DialogContent CancelEditConfirmationDialog => new DialogContent
        {
            Title = "Discard changes",
            Message = $"Are you sure you want to discard your changes?",
            PositiveButtonText = "Discard",
            NegativeButtonText = "Cancel"
        };

        public DialogContent DeleteConfirmationDialog
        {
            get
            {
                // Counts animals, not events, so the wording follows the number of animals. For
                // example, 3 gives "all 3 unsent diagnoses", 2 gives "2 unsent diagnoses" and 1
                // gives "1 unsent diagnosis".
                var count = UnsentEvents?.Sum(e => e.AssociatedAnimals.Count);
                return new DialogContent
                {
                    Title = "Delete session",
                    Message = $"This will delete {(count > 2 ? $"all {count}" : $"{count}")} unsent {(count > 1 ? "diagnoses" : "diagnosis")} entered this session.",
                    PositiveButtonText = "Delete",
                    NegativeButtonText = "Cancel"
                };
            }
        }
    }
}
