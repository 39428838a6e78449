/*
 * Shared logic of the event summary screens. The summary works on a cache of events (_events) that
 * RefreshEventCache fills: the single holding pen event, or the session batch's events of type T.
 * The dirty check updates each event's data and compares it with the stored or original copy. The
 * save, cancel and delete paths then change the DataContext, the saved batch and the session flags
 * in orders that differ for single, batch, treatment and holding pen summaries. IsEventDirty must
 * be worked out before UpdateHoldingPenEvent, which does nothing while it is false.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// What the event summaries share: the dirty check, saving an edit of an unsent or holding pen event,
    /// cancelling and deleting, and their analytics. A batch summary works on the session's batch of events,
    /// the others on the single current event.
    /// </summary>
    public abstract class AnimalEventSummaryBaseViewModel<T> : AnimalEventStepBaseViewModel<T> where T : AnimalEvent, new()
    {
        /// <summary>
        /// Empty until RefreshEventCache runs, and not refreshed on its own when the batch changes.
        /// </summary>
        protected List<T> _events = new List<T>();

        protected AnimalEventSummaryBaseViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>The analytics category of the event.</summary>
        protected abstract EventCategory Category { get; }

        /// <summary>The analytics action of an edit made while editing a holding pen event.</summary>
        protected abstract string HoldingPenEditAction { get; }

        /// <summary>Whether the summary is of the session's batch of events rather than one event.</summary>
        protected virtual bool IsBatchSummary => false;

        /// <summary>
        /// Treatment summaries (health, dry off) keep the batch after saving, for "add another treatment", track
        /// deletes, and cancel a holding pen edit by dropping the batch only.
        /// </summary>
        protected virtual bool IsTreatmentSummary => false;

        /// <summary>The event edited in place of a holding pen event.</summary>
        protected virtual T HoldingPenEvent => Event;

        /// <summary>The ids whose edit a cancel gives up and a delete removes.</summary>
        protected virtual List<Guid> EditedEventIds => _session.CurrentEventBatch.OriginalEditableEventIds;

        /// <summary>
        /// Written only by CheckIfUnsentEventIsDirty, and read as the guard of
        /// UpdateHoldingPenEvent.
        /// </summary>
        public bool IsEventDirty { get; private set; }

        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

        public bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;

        public virtual List<T> UnsentEvents => _events.Where(x => x.Status.IsUnsent()).ToList();

        public void RefreshEventCache()
        {
            // A holding pen edit caches just that one event. Otherwise the batch's events of type
            // T are cached, or an empty list when there is no batch.
            _events = IsEditingHoldingPen
                ? new List<T> { HoldingPenEvent }
                : _session.CurrentEventBatch?.GetEventsAsType<T>() ?? new List<T>();
        }

        protected virtual void UpdateEventData(T animalEvent)
        {
            animalEvent.UpdateData();
        }

        #region Dirty check

        public void CheckIfUnsentEventIsDirty()
        {
            // A batch being recovered is never reported dirty.
            if (IsBatchSummary && _session.IsRecoveringBatch)
            {
                IsEventDirty = false;
                return;
            }
            // Outside holding pen edits a true flag stays true even if the edits are later undone.
            // A holding pen edit is worked out afresh on every call.
            IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
        }

        protected virtual bool IsUnsentEventDirty()
        {
            // Event data is refreshed first, so the comparison sees the latest field values.
            if (IsBatchSummary)
            {
                UnsentEvents.ForEach(UpdateEventData);
            }
            else
            {
                Event.UpdateData();
            }

            if (IsEditingHoldingPen)
            {
                // The comparison is against the holding pen event as stored in the session,
                // converted to T with the session's reference data.
                var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<T>(_session.HoldingPenReferenceData);
                return DiffersFromHoldingPenEvent(HoldingPenEvent, originalEvent);
            }

            // A batch compares its unsent events with the ids that were editable when the edit
            // began.
            return IsBatchSummary
                ? _dataContext.AnimalEvents.IsUnsentEventDirty(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds)
                : _dataContext.AnimalEvents.IsUnsentEventDirty(Event);
        }

        protected virtual bool DiffersFromHoldingPenEvent(T animalEvent, T originalEvent)
        {
            // Animal keys are compared in order, so the same animals in a different order also
            // count as a change.
            return animalEvent.EventDate.Ticks != originalEvent.EventDate.Ticks ||
                   animalEvent.DataRaw != originalEvent.DataRaw ||
                   !animalEvent.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey));
        }

        #endregion

        #region Saving, cancelling, deleting

        public virtual void UpdateUnsentEvent()
        {
            if (!IsBatchSummary)
            {
                Event.UpdateData();
                _dataContext.AnimalEvents.UpdateUnsentEvent(Event);
                _session.IsEditingUnsent = false;
                return;
            }

            // The cache is reloaded first so events added or removed in the batch are saved.
            RefreshEventCache();
            UnsentEvents.ForEach(UpdateEventData);
            _dataContext.AnimalEvents.UpdateUnsentEvent(UnsentEvents, _session.CurrentEventBatch.OriginalEditableEventIds);
            // Once the events are stored, the saved copy of the batch is removed hard. The batch
            // itself stays in the session only for treatment summaries.
            RemoveCurrentSavedBatch(DeleteType.Hard);
            if (!IsTreatmentSummary)
            {
                _session.CurrentEventBatch = null;
            }
            _session.IsEditingUnsent = false;
        }

        public void UpdateHoldingPenEvent()
        {
            // Nothing is written unless CheckIfUnsentEventIsDirty found a change.
            if (!IsEventDirty)
            {
                return;
            }

            ApplyChangesToHoldingPenEvent(HoldingPenEvent);
            // Marks the edited event for upload, stores it, and rebuilds the detail batch from it
            // so the detail page shows the edit.
            _session.CurrentEditHoldingPenEvent.UploadStatus = HoldingPenUploadStatus.ReadyForUpload;
            _dataContext.HoldingPen.UpdateEvent(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage = true;

            if (IsBatchSummary)
            {
                RemoveCurrentSavedBatch(DeleteType.Hard);
                _session.CurrentEventBatch = null;
            }
        }

        protected virtual void ApplyChangesToHoldingPenEvent(T animalEvent)
        {
            UpdateEventData(animalEvent);
            _session.CurrentEditHoldingPenEvent.UpdateWithChangesFromEvent(animalEvent);
        }

        public void CancelUnsentEdit()
        {
            if (!IsBatchSummary)
            {
                // A holding pen event was never changed in the DataContext, so its edit is dropped
                // without a DataContext cancel.
                if (!IsEditingHoldingPen)
                {
                    _dataContext.AnimalEvents.CancelUnsentEdit(Event);
                }
                Event = null;
                _session.IsEditingUnsent = false;
                return;
            }

            // A treatment batch cancelling a holding pen edit only drops the batch.
            // IsEditingUnsent is left as it was.
            if (IsTreatmentSummary && IsEditingHoldingPen)
            {
                _session.CurrentEventBatch = null;
                return;
            }

            // A batch being recovered keeps its saved copy. Otherwise that copy is soft-deleted
            // before the edited ids are cancelled.
            if (!_session.IsRecoveringBatch)
            {
                RemoveCurrentSavedBatch(DeleteType.Soft);
            }
            _dataContext.AnimalEvents.CancelUnsentEdit(EditedEventIds);
            _session.CurrentEventBatch = null;
            _session.IsEditingUnsent = false;
        }

        /// <summary>
        /// Drops unsaved work only: the batch and its saved copy, or the current event. No stored
        /// event is deleted.
        /// </summary>
        public void DeleteEvent()
        {
            if (IsBatchSummary)
            {
                if (IsTreatmentSummary)
                {
                    // Counted before the batch is dropped, while UnsentEvents can still be read.
                    TroubleshootingSupportService.Instance.RecordEvent(Category, "Deleted unsaved events from summary", UnsentEvents.Count.ToString());
                }
                RemoveCurrentSavedBatch(DeleteType.Hard);
                _session.CurrentEventBatch = null;
            }
            else
            {
                Event = null;
            }
            ResetAddEventFromPreviousActivityOnDeleteEvent();
        }

        /// <summary>
        /// Unlike DeleteEvent, this deletes the stored events as well: the originally editable ids
        /// for a batch, or Event itself.
        /// </summary>
        public void DeleteUnsentEvent()
        {
            if (IsBatchSummary)
            {
                RemoveCurrentSavedBatch(DeleteType.Hard);
                _dataContext.AnimalEvents.DeleteEvents(EditedEventIds);
                _session.CurrentEventBatch = null;
            }
            else
            {
                _dataContext.AnimalEvents.Delete(Event);
                Event = null;
            }
            _session.IsEditingUnsent = false;
        }

        #endregion

        #region Analytics

        protected void TrackAnimalCount(int count)
        {
            TroubleshootingSupportService.Instance.RecordEvent(Category, "Event animal count", count.ToString());
        }

        /// <summary>Records the finish under the section the event was started from.</summary>
        protected void TrackFinish()
        {
            // A herd audit start takes precedence. A lookup start counts only while an add-event
            // status is set; otherwise the finish goes under the event's own category.
            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{Category}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != AddEventStatus.None)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{Category}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(Category, "finish");
            }
        }

        public virtual void TrackSummaryEdit(string fieldEdited)
        {
            // Edits made while editing a holding pen event are recorded under the holding pen
            // category with the subclass's action name.
            if (IsEditingHoldingPen)
            {
                TrackHoldingPenEdit(fieldEdited);
                return;
            }
            TroubleshootingSupportService.Instance.RecordEvent(Category, "Summary edit", fieldEdited);
        }

        public void TrackHoldingPenEdit(string fieldEdited)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, HoldingPenEditAction, fieldEdited);
        }

        #endregion

        public DialogContent CancelEditConfirmationDialog => new DialogContent
        {
            Title = "Discard changes",
            Message = "Are you sure you want to discard your changes?",
            PositiveButtonText = "Discard",
            NegativeButtonText = "Cancel"
        };
    }
}
