/*
 * Builds the dry-off home screen's list of recent events for the current herd, and starts new,
 * edited or recovered dry-off events by writing them into the shared application session.
 * LoadRecentEvents must run before RecentEvents, UnsentEventsCount and UnsentEventsMessage hold
 * anything useful. It merges locally stored dry-offs with previously sent batches and groups both
 * by local calendar day. The create and edit methods replace the session's CurrentEvent and
 * CurrentEventBatch, so later screens work from whichever call ran last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class DryOffHomeViewModel
    {
        private DataContext _dataContext;
        private ApplicationSettings _settings;
        /// <summary>
        /// Each read calls IoC.Get, so no session is cached here; CurrentHerd reads through this as
        /// well.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public DryOffHomeViewModel(ApplicationSettings settings, DataContext dataContext)
        {
            _dataContext = dataContext;
            _settings = settings;
            // Starts empty so UnsentEventsMessage reports no recent events before any load has
            // run.
            this.RecentEvents = new List<RecentDryOffEventDateGroupModel>();
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public List<RecentDryOffEventDateGroupModel> RecentEvents { get; private set; }

        /// <summary>
        /// Set only by LoadRecentEvents; it counts associated animals not yet uploaded, not events.
        /// </summary>
        public int UnsentEventsCount { get; private set; }

        public string UnsentEventsMessage
        {
            get
            {
                if (this.RecentEvents.Count == 0)
                {
                    return "No recent events";
                }

                if (UnsentEventsCount < 1)
                {
                    return "All events uploaded";
                }

                // For a count of 1 this gives "1 unsent event", and for 3 it gives "3 unsent
                // events".
                return $"{this.UnsentEventsCount} unsent event{(this.UnsentEventsCount == 1 ? "" : "s")}";
            }
        }

        public bool ViewRecentEvents { get; set; }

        public bool HasLoadedEvents { get; set; }

        #region "Data Loading"

        /// <summary>
        /// Without a current herd it returns early, leaving RecentEvents and HasLoadedEvents
        /// unchanged.
        /// </summary>
        public void LoadRecentEvents()
        {
            if (CurrentHerd == null)
            {
                return;
            }

            // Newest event date comes first; events sharing a date keep their creation order.
            var dryOffEvents = _dataContext.AnimalEvents.GetAllDryOffEvents(
                CurrentHerd.AnimalGroupBPNumber).OrderByDescending((DryOffEvent x) => x.EventDate).ThenBy((DryOffEvent x) => x.CreatedDate).ToList();
            // The query is deferred and runs in the second loop below. Each batch must hold at
            // least one event, because its first event's date is the grouping key. Within a date,
            // events with the same Id collapse to the most recently created copy, and the batch
            // ids are kept for recovery.
            var batches = from batch in _dataContext.EventBatches.GetBatchesByType(CurrentHerd.AnimalGroupBPNumber,
                                                                              EventType.DryOff)
                          group batch by batch.Events.First().EventDate
                          into batch
                          select new { Date = batch.Key, Events = batch.SelectMany(b => b.Events).GroupBy(e => e.Id).Select(g => g.OrderBy(e => e.CreatedDate).Last()).ToList(), BatchIds = batch.Select(batch => batch.Id).ToArray() };

            int unsentEvents = 0;
            var results = new List<RecentDryOffEventDateGroupModel>();

            // Load unsent events
            var linkedEvents = _dataContext.AnimalEvents.GetLinkedEvents<HealthEvent>(dryOffEvents.Select(x => x.Id));
            // Every dry-off gets a Treatment: the stored linked health event if one exists,
            // otherwise a new in-memory one whose animals are copies of the dry-off's animals.
            foreach (var e in dryOffEvents)
            {
                if (linkedEvents.ContainsKey(e.Id))
                {
                    e.Treatment = linkedEvents[e.Id];
                }
                else
                {
                    // The id is created first so each copied AssociatedCow can point at it through
                    // EventID.
                    var treatmentId = Guid.NewGuid();
                    e.Treatment = new HealthEvent
                    {
                        Id = treatmentId,
                        CreatedDate = DateTime.Now,
                        EventDate = e.EventDate,
                        Status = EventStatus.ReadyForUpload,
                        AnimalGroupBPNumber = e.AnimalGroupBPNumber,
                        AssociatedAnimals = e.AssociatedAnimals.Select(x => new AssociatedCow(x)
                        {
                            Id = Guid.NewGuid(),
                            EventID = treatmentId
                        }).ToList(),
                        EventType = EventType.HealthRecord
                    };
                }

                var eventGroup = new RecentDryOffEventBatchViewModel(new List<AnimalEvent> { e });
                // Days are compared in local time, so events whose UTC timestamps fall on the same
                // local day share one group.
                var eventDateGroup = results.FirstOrDefault(x => x.EventDate.ToLocalTime().Date == e.EventDate.ToLocalTime().Date);
                if (eventDateGroup == null)
                {
                    eventDateGroup = new RecentDryOffEventDateGroupModel
                    {
                        EventDate = e.EventDate,
                        Batches = new List<RecentDryOffEventBatchViewModel>(),
                        RecoveredBatches = new List<RecoveredDryOffEventBatchViewModel>()
                    };
                    results.Add(eventDateGroup);
                }

                // An event that Matches a batch already in that day is appended to it; otherwise
                // its own one-event batch is added.
                var preexistingBatch = eventDateGroup.Batches.FirstOrDefault(b => b.Matches(e));
                if (preexistingBatch != null)
                {
                    preexistingBatch.Events.Add(e);
                }
                else
                {
                    eventDateGroup.Batches.Add(eventGroup);
                }

                unsentEvents += e.AssociatedAnimals.Count(x => x.Status != EventStatus.Uploaded);
            }

            // Load sent events
            foreach (var batch in batches)
            {
                // SingleOrDefault relies on each local day having at most one group. A new group
                // made here stores its date in local time, while groups from the loop above keep
                // the raw event date.
                var eventGroup = results.SingleOrDefault(e => e.EventDate.ToLocalTime().Date == batch.Date.ToLocalTime().Date);
                if (eventGroup == null)
                {
                    eventGroup = new RecentDryOffEventDateGroupModel
                    {
                        EventDate = batch.Date.ToLocalTime(),
                        Batches = new List<RecentDryOffEventBatchViewModel>(),
                        RecoveredBatches = new List<RecoveredDryOffEventBatchViewModel>()
                    };
                    results.Add(eventGroup);
                }

                eventGroup.RecoveredBatches.Add(new RecoveredDryOffEventBatchViewModel(batch.Events, batch.BatchIds));
            }

            // Both sources are merged and ordered with the newest day first.
            results = results.OrderByDescending(s => s.EventDate).ToList();

            this.RecentEvents = results;
            // The count is recomputed from the grouped batches. For example, two unsent events
            // with 3 and 2 animals, one of them uploaded, give 4. A null Batches or Events list
            // contributes zero.
            this.UnsentEventsCount = results.Sum(p => p.Batches?.Sum(b => b.Events?.Sum(e => e.AssociatedAnimals.Count(a => a.Status != EventStatus.Uploaded))) ?? 0);
            HasLoadedEvents = true;
        }

        #endregion

        #region "Event Creation"

        /// <summary>
        /// Replaces the session batch with one that wraps the given list itself, with no other
        /// fields set.
        /// </summary>
        public void SelectEventBatch(List<AnimalEvent> events)
        {
            _session.CurrentEventBatch = new EventBatch
            {
                Events = events
            };
        }

        /// <summary>
        /// Requires a current herd, because its AnimalGroupBPNumber is read. The dry-off date is
        /// the current UTC time, while the treatment date is today's local midnight converted to
        /// UTC. The session batch is reset to an empty one.
        /// </summary>
        public void StartDryOffEvent()
        {
            _session.CurrentEvent = new DryOffEvent()
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.ToUniversalTime(),
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
                EventType = EventType.DryOff,
                Treatment = new HealthEvent
                {
                    Id = Guid.NewGuid(),
                    CreatedDate = DateTime.Now,
                    EventDate = DateTime.Now.Date.ToUniversalTime(),
                    EventType = EventType.HealthRecord,
                    Status = EventStatus.ReadyForUpload,
                    AssociatedAnimals = new List<AssociatedCow>(),
                    AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber
                }
            };

            _session.CurrentEventBatch = new EventBatch();
        }

        #endregion

        #region "Event Editing"

        /// <summary>
        /// Logs an error and does nothing if any event has no Treatment. Every event is assumed to
        /// be a DryOffEvent, since the as-cast results are dereferenced.
        /// </summary>
        public void BeginEditEvent(RecentDryOffEventBatchViewModel eventBatch)
        {
            if (eventBatch.Events.Any(x => (x as DryOffEvent).Treatment == null))
            {
                var ex = new Exception("Attempted editing dryoff without ghost treatment");
                LogHelper.Error("DryOffHomeViewModel", ex);
                return;
            }

            // Only treatments that carry a TreatmentCode are opened for edit along with the
            // dry-off events.
            var healthEvents = eventBatch.Events.Select(x => (x as DryOffEvent).Treatment).Where(t => !string.IsNullOrEmpty(t.Data.TreatmentCode));
            _dataContext.AnimalEvents.BeginEditForEvents(eventBatch.Events.Union(healthEvents));
            var firstEvent = eventBatch.FirstEvent;
            // Editing works on a new dry-off with a fresh id. It copies the first event's date,
            // type, reason and treatment, takes the herd number from the session, and starts with
            // no animals.
            var dryOffEvent = new DryOffEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = firstEvent.EventDate,
                EventType = firstEvent.EventType,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
                Treatment = HealthEvent.CopyFrom(firstEvent.Treatment)
            };
            dryOffEvent.Data.Reason = firstEvent.Data.Reason;
            _session.CurrentEvent = dryOffEvent;
            // A second CopyFrom of the first treatment is stored as CurrentUnsentEvent, separate
            // from the one inside CurrentEvent.
            _session.CurrentUnsentEvent = HealthEvent.CopyFrom(firstEvent.Treatment);
            // This deferred query is enumerated twice below. The linked ids include only
            // treatments of editable events that have a TreatmentCode.
            var editableEventIds = eventBatch.Events.Cast<DryOffEvent>().Where(x => x.StatusWithTreatment.IsEditable());

            _session.CurrentEventBatch = new EventBatch
            {
                Events = eventBatch.Events,
                OriginalEditableEventIds = editableEventIds.Select(x => x.Id).ToList(),
                OriginalEditableLinkedEventIds = editableEventIds.Where(x => x.Treatment != null && !string.IsNullOrEmpty(x.Treatment.Data.TreatmentCode)).Select(x => x.Treatment.Id).ToList()
            };

            _session.IsEditingUnsent = true;
        }

        /// <summary>
        /// The edit event takes its date and raw data from the batch's first event. With no events,
        /// the date falls back to today's local midnight in UTC and the raw data is null.
        /// </summary>
        public void BeginEditRecoveredEvent(RecoveredDryOffEventBatchViewModel recentEventsModel)
        {
            _session.CurrentEvent = new DryOffEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.DryOff,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
                DataRaw = recentEventsModel.Events?.FirstOrDefault()?.DataRaw
            };

            var firstEvent = recentEventsModel.Events?.FirstOrDefault() as DryOffEvent;
            // The treatment is copied only when the first event is a DryOffEvent that has one.
            if (firstEvent?.Treatment != null)
            {
                ((DryOffEvent)_session.CurrentEvent).Treatment = HealthEvent.CopyFrom(firstEvent.Treatment);
            }

            // Recovered edits record no original editable ids. The source batch ids are carried in
            // RecoveredBatchIds, and both session flags are set.
            _session.CurrentEventBatch = new EventBatch
            {
                Events = recentEventsModel.Events,
                RecoveredBatchIds = recentEventsModel.BatchIds,
                OriginalEditableEventIds = new List<Guid>(),
                OriginalEditableLinkedEventIds = new List<Guid>()
            };
            _session.IsEditingUnsent = true;
            _session.IsRecoveringBatch = true;
        }

        #endregion
    }
}
