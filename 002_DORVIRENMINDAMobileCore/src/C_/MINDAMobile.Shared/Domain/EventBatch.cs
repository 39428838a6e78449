/*
 * Holds a batch of animal events and writes the whole batch to the data store after each add or
 * remove, unless the change is a holding-pen edit. The save runs on a thread-pool thread. The
 * shared `_saveLock` keeps list changes and the save from overlapping. `LoadBatch` reloads a
 * stored batch's events and replaces the recorded ids of the originally editable events with ids
 * the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class EventBatch
    {
        private List<AnimalEvent> _events;
        private readonly object _saveLock = new object();

        /// <summary>
        /// Both properties resolve from the IoC container on each access rather than being cached.
        /// </summary>
        private DataContext _context { get { return IoC.Get<DataContext>(); } }
        private ApplicationSettings _settings { get { return IoC.Get<ApplicationSettings>(); } }

        public EventBatch()
        {
            Id = Guid.NewGuid();

            RecoveredBatchIds = new Guid[0];
            Events = new List<AnimalEvent>();
        }

        public Guid Id { get; set; }
        public Guid[] RecoveredBatchIds { get; set; }

        public List<Guid> OriginalEditableEventIds { get; set; }
        public List<Guid> OriginalEditableLinkedEventIds { get; set; }

        public List<AnimalEvent> Events
        {
            get { return _events; }
            set
            {
                _events = value;
                // Assigning `Events` snapshots the ids of events that are editable at that moment
                // and clears the linked list. Later add and remove calls don't change either list.
                OriginalEditableEventIds = _events.Where(x => x.Status.IsEditable()).Select(x => x.Id).ToList();
                OriginalEditableLinkedEventIds = new List<Guid>();
            }
        }

        public void AddEvent(AnimalEvent animalEvent, bool isHoldingPenEdit = false)
        {
            // Taking the lock keeps a queued background save from reading the list while it is
            // being changed.
            lock (_saveLock) { Events.Add(animalEvent); }
            SaveBatch(isHoldingPenEdit);
        }

        public void AddEvents(IEnumerable<AnimalEvent> animalEvents, bool isHoldingPenEdit = false)
        {
            lock (_saveLock) { Events.AddRange(animalEvents); }
            SaveBatch(isHoldingPenEdit);
        }

        public void RemoveEvent(Guid eventId, bool isHoldingPenEdit = false)
        {
            lock (_saveLock) { Events.Remove(Events.Find(x => x.Id == eventId)); }
            SaveBatch(isHoldingPenEdit);
        }

        public void SaveBatch(bool IsHoldingPenEdit = false)
        {
            // Holding-pen edits change the in-memory list but are never persisted here.
            if (IsHoldingPenEdit) { return; }

            // The caller returns before the write happens, and a failed save is only logged. The
            // caller is never told about the failure.
            ThreadPool.QueueUserWorkItem(w =>
            {
                try
                {
                    lock (_saveLock)
                    {
                        // The batch is stored together with the current username and selected herd
                        // number, read when the work item runs.
                        _context.EventBatches.AddOrUpdate(this, _settings.Username, _settings.SelectedHerdBPNumber);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Error(nameof(EventBatch), "Failed to save event batch", e);
                }
            });

        }

        public void LoadBatch(string savedEventBatchId, string[] originalEventIds, string[] originalLinkedEventIds)
        {
            // An unparsable id is logged and leaves this batch unchanged.
            var isGuid = Guid.TryParse(savedEventBatchId, out var savedEventBatchGuid);
            if (!isGuid)
            {
                var message = new Exception("Cannot parse saved event batch id");
                LogHelper.Error(nameof(EventBatch), message);
                return;
            }

            var savedEventBatch = _context.EventBatches.Get(savedEventBatchGuid);
            // If no batch is stored under that id, this batch keeps its own events and id lists.
            if (savedEventBatch != null)
            {
                // Hook the event batch with the original id.
                RecoveredBatchIds = new[] { savedEventBatchGuid };

                // Update the events.
                Events = savedEventBatch.Events;

                // These lists overwrite what the `Events` setter just computed. Strings that don't
                // parse are dropped. For example, two inputs with one bad string give a
                // one-element list and one logged error.
                var convertedOriginalIds = originalEventIds.Select(x => Guid.TryParse(x, out var id) ? id : (Guid?)null);
                OriginalEditableEventIds = convertedOriginalIds.Where(x => x.HasValue).Select(x => x.Value).ToList();
                if (convertedOriginalIds.Any(x => !x.HasValue))
                {
                    var message = new Exception("Cannot parse original event id");
                    LogHelper.Error(nameof(EventBatch), message);
                }

                var convertedLinkedIds = originalLinkedEventIds.Select(x => Guid.TryParse(x, out var id) ? id : (Guid?)null);
                OriginalEditableLinkedEventIds = convertedLinkedIds.Where(x => x.HasValue).Select(x => x.Value).ToList();
                if (convertedLinkedIds.Any(x => !x.HasValue))
                {
                    var message = new Exception("Cannot parse original linked event id");
                    LogHelper.Error(nameof(EventBatch), message);
                }
            }
        }

        public List<T> GetEventsAsType<T>() where T : AnimalEvent
        {
            // If any event is not a `T`, `Cast` throws `InvalidCastException`.
            return Events.Cast<T>().ToList();
        }
    }
}
