/*
 * Drives the summary screen of a body condition score session. It reads the scored events from the
 * session's current batch, or, when a holding-pen event is being edited, from the single current
 * event. From those events it derives the average, the animal count and a per-score breakdown.
 * ReloadSummaryDataFromSession has to run before AverageDisplay, CountDisplay or AggregateList
 * reflect the session, because they read the ApplicableEvents list it caches. Each finishing
 * action (complete, update unsent, update holding pen, cancel, delete) passes the events to the
 * data context, removes the saved batch and clears the session's current batch.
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
    public class BodyConditionScoreEventSummaryViewModel : AnimalEventStepBaseViewModel<BodyConditionScoreEvent>
    {
        /// <summary>
        /// Subset of Events returned by EventUtils.GetApplicableEvents; stays empty until
        /// ReloadSummaryDataFromSession fills it.
        /// </summary>
        public List<BodyConditionScoreEvent> ApplicableEvents = new List<BodyConditionScoreEvent>();
        /// <summary>
        /// One entry per distinct score, sorted by score ascending, rebuilt on each reload.
        /// </summary>
        public List<BodyConditionScoreAggregateModel> AggregateList = new List<BodyConditionScoreAggregateModel>();

        public BodyConditionScoreEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>
        /// Set only by CheckIfUnsentEventIsDirty. UpdateHoldingPenEvent writes nothing while this
        /// is false.
        /// </summary>
        public bool IsEventDirty { get; private set; }

        public string DateLabel
        {
            get { return "Date"; }
        }

        public string DateDisplay
        {
            // Uses the first event's date converted to local time, or an empty string when there
            // are no events.
            get { return Events.FirstOrDefault()?.EventDate.ToLocalTime().GetDateTheWayEliLikesIt() ?? string.Empty; }
        }

        public int DateIndex
        {
            get { return 1; }
        }

        public string DateWarningMessage
        {
            get
            {
                // Returns null when every event is editable. Otherwise it counts the editable
                // ones: 3 editable plus 1 locked gives "This will only update the 3 unsent
                // scores".
                var savedCount = Events.Count(x => x.Status.IsEditable());
                if (!Events.Any(x => !x.Status.IsEditable()))
                    return null;

                return $"This will only update the {savedCount} unsent score{(savedCount > 1 ? "s" : string.Empty)}";
            }
        }

        public string BCSAverageText
        {
            get
            {
                return IsEditingHoldingPen ? "BCS" : "Average BCS";
            }
        }
        public string AverageLabel
        {
            get { return "Average"; }
        }

        public string AverageDisplay
        {
            // Averages the raw scores to one decimal place; scores 3, 4 and 4 average 3.67 and
            // display as "3.7".
            get { return ApplicableEvents?.Any() != true ? string.Empty : ApplicableEvents.Average(e => e.Data.Score).ToString("F1"); }
        }

        public string CountLabel
        {
            get { return "Count"; }
        }

        public string CountDisplay
        {
            // Counts associated animals summed over all applicable events, not events. The
            // singular "animal" is used only when the total is exactly 1.
            get { return ApplicableEvents?.Sum(e => e.AssociatedAnimals.Count) == 1 ? $"{ApplicableEvents?.Sum(e => e.AssociatedAnimals.Count)} animal" : $"{ApplicableEvents?.Sum(e => e.AssociatedAnimals.Count)} animals" ; }
        }

        public int CountIndex
        {
            get { return 2; }
        }

        public string AnimalLabel
        {
            get { return "Animal"; }
        }

        public string Title
        {
            get { return "Summary"; }
        }
        public string DeleteLabel
        {
            get { return "Delete this BCS session"; }
        }

        public string AddAnotherLabel
        {
            get { return "Add another BCS"; }
        }
        
        public List<BodyConditionScoreEvent> Events
        {
            get
            {
                // Outside holding-pen editing this is the whole batch's events. While editing a
                // holding-pen event it is a one-item list holding the session's current event.
                return  !IsEditingHoldingPen ? _session.CurrentEventBatch.GetEventsAsType<BodyConditionScoreEvent>() : new List<BodyConditionScoreEvent>() {_session.CurrentEvent as BodyConditionScoreEvent};
            }
        }

        public List<BodyConditionScoreEvent> UnsentEvents
        {
            get
            {
                return Events.Where(x => x.Status.IsUnsent()).ToList();
            }
        }

        /// <summary>
        /// Recomputes the cached summary from the session's events; call after any change to the
        /// batch before reading the summary properties.
        /// </summary>
        public void ReloadSummaryDataFromSession()
        {
            ApplicableEvents = EventUtils.GetApplicableEvents(Events);
            // AnimalCount counts events per score and the percentage is a 0–1 fraction, computed
            // in decimal so integer division cannot truncate it to 0. For example, 10 applicable
            // events with 4 scored 3 give AnimalCount 4 and 0.4. An empty list produces no groups,
            // so the division never runs.
            AggregateList = ApplicableEvents.GroupBy(x => x.Data.Score).OrderBy(x => x.Key).Select(x => new BodyConditionScoreAggregateModel
            {
                AnimalCount = x.Count(),
                BodyConditionScore = x.Key.ToScoreEnum(),
                PercentageOfAnimalsForBCS = (decimal)x.Count() / (decimal)ApplicableEvents.Count
            }).ToList();
        }
        
        public void CheckIfUnsentEventIsDirty()
        {
            // A batch being recovered is never treated as dirty.
            if (_session.IsRecoveringBatch)
            {
                IsEventDirty = false;
                return;
            }
            // Outside holding-pen editing, a dirty flag that was already set stays set. In
            // holding-pen mode the flag is recomputed on every call.
            IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
        }
        
        private bool IsUnsentEventDirty()
        {
            // Brings each unsent event's data up to date before comparing it with what is stored.
            UnsentEvents.ForEach(e =>
            {
                e.UpdateData();
            });
            
            if (IsEditingHoldingPen)
            {
                // Rebuilds the original event from the stored holding-pen record, then compares
                // the event date ticks, the raw data and the animal keys. SequenceEqual is
                // order-sensitive, so a reordered animal list also counts as a change.
                var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<BodyConditionScoreEvent>(_session.HoldingPenReferenceData);
                if (Event.EventDate.Ticks != originalEvent.EventDate.Ticks ||
                    Event.DataRaw != originalEvent.DataRaw ||
                    !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey)))
                    return true;
                return false;
            }
            // Batch mode delegates the comparison to the data context, using the IDs of the events
            // originally opened for editing.
            return _dataContext.AnimalEvents.IsUnsentEventDirty(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds);
        }
        
        public void UpdateUnsentEvent()
        {
            // Logs the total animal count before anything is written.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "Event animal count", UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());

            UnsentEvents.ForEach(e =>
            {
                e.UpdateData();
            });
            
            // Writes the edits over the originally opened events, discards the saved batch and
            // leaves unsent-edit mode.
            _dataContext.AnimalEvents.UpdateUnsentEvent(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds);
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }

        public void CompleteEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "Event animal count", UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());

            UnsentEvents.ForEach(e =>
            {
                e.UpdateData();
            });
            
            // Completes the unsent events and then records their associated animals.
            _dataContext.AnimalEvents.CompleteEvents(UnsentEvents);
            _dataContext.AnimalEvents.AddAssociatedCows(UnsentEvents.SelectMany(x => x.AssociatedAnimals));
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
            
            // Chooses the log category: herd audit first, then lookup only when an add-event
            // status is set, and plain body condition scoring otherwise.
            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{EventCategory.BodyConditionScore}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != default)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{EventCategory.BodyConditionScore}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "finish");
            }


            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.BodyConditionScore);
        }

        public void UpdateHoldingPenEvent()
        {
            // Depends on CheckIfUnsentEventIsDirty having run; without it, edits are silently
            // skipped.
            if (!IsEventDirty)
                return;

            UnsentEvents.ForEach(e =>
            {
                e.UpdateData();
                // Copies each updated event's changes onto the holding-pen record being edited.
                _session.CurrentEditHoldingPenEvent.UpdateWithChangesFromEvent(e);
            });
            
           
            // Marks the record for upload and persists it. It then rebuilds the detail batch from
            // it, flagged as edited on the detail page.
            _session.CurrentEditHoldingPenEvent.UploadStatus = HoldingPenUploadStatus.ReadyForUpload;
            _dataContext.HoldingPen.UpdateEvent(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage = true;
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
        }
        
        public void CancelUnsentEdit()
        {
            // A recovered batch keeps its saved copy; otherwise the saved batch is only
            // soft-removed.
            if (!_session.IsRecoveringBatch)
            {
                RemoveCurrentSavedBatch(DeleteType.Soft);
            }
            // Reads OriginalEditableEventIds from the batch, so it must run before the batch is
            // set to null on the next line.
            _dataContext.AnimalEvents.CancelUnsentEdit(_session.CurrentEventBatch.OriginalEditableEventIds);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
            
        }
        
        public void DeleteEvent()
        {
            // Logs the animal count of the unsent events, then hard-removes the saved batch and
            // resets the add-event state.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "Deleted unsaved events from summary", UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;
            ResetAddEventFromPreviousActivityOnDeleteEvent();
        }
        
        public void DeleteUnsentEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "Deleted " + (_session.IsRecoveringBatch ? "recovered" : "edited") + " events from summary", UnsentEvents.Sum(x => x.AssociatedAnimals.Count).ToString());
            RemoveCurrentSavedBatch(DeleteType.Hard);
            // Deletes the stored events that were originally opened for editing; like
            // CancelUnsentEdit, this must happen before the batch is cleared.
            _dataContext.AnimalEvents.DeleteEvents(_session.CurrentEventBatch.OriginalEditableEventIds);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }

        public DialogContent CancelEditConfirmationDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Discard changes",
                    Message = "Are you sure you want to discard your changes?",
                    PositiveButtonText = "Discard",
                    NegativeButtonText = "Cancel"
                };
            }
        }

        public DialogContent DeleteConfirmationDialog
        {
            get
            {
                var count = UnsentEvents?.Sum(e => e.AssociatedAnimals.Count);
                // Counts of 1 and 2 read plainly, while higher counts gain "all": 1 gives "1
                // unsent score", 2 gives "2 unsent scores" and 5 gives "all 5 unsent scores".
                var countString = count > 2 ? $"all {count}" : $"{count}";
                var scoreString = count > 1 ? "scores" : "score";
                return new DialogContent
                {
                    Title = "Delete session",
                    Message = $"This will delete {countString} unsent {scoreString} entered this session.",
                    PositiveButtonText = "Delete",
                    NegativeButtonText = "Cancel"
                };
            }
        }
        
        /// <summary>
        /// True when the previous section in the settings was herd audit; CompleteEvent uses it to
        /// choose the log category.
        /// </summary>
        public bool IsEventFromHerdAudit =>
            _settings.PreviousSection == MindaSection.HerdAudit;
        
        public bool IsEventFromLookup =>
            _settings.PreviousSection == MindaSection.Lookup;
        
        public void TrackAnimalBreakdownView(string filterScore)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "Summary breakdown view", filterScore);
        }

        public void TrackSummaryEdit(string fieldEdited)
        {
            // Edits made while a holding-pen event is open are logged under the holding-pen
            // category instead of the summary category.
            if (IsEditingHoldingPen)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "BCS edit", fieldEdited);
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.BodyConditionScore, "Summary edit", fieldEdited);
            }
        }

    }
}
