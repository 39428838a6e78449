/*
 * Builds the data for a herd's health home screen and prepares shared session state for creating
 * or editing health and dry-off records. LoadRecentEvents merges three sources into one list of
 * day groups, keyed by local calendar date, and derives the unsent count from them. The three
 * sources are saved health events (with any linked dry-off event shown in their place), stored
 * health-record batches and stored dry-off batches. LoadUpcomingActions groups pending doses by
 * day in the same way. The Start, Select and BeginEdit methods fill the ApplicationSession's
 * CurrentEvent, CurrentEventBatch and editing flags, which later screens read. The load methods
 * return early when there is no current herd, while the start and edit methods read the herd
 * without checking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthHomeViewModel
    {
        private DataContext _dataContext;
        private ApplicationSettings _settings;

        /// <summary>
        /// Resolved from the IoC container on every access rather than stored, so the instance
        /// currently registered is always used.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        /// <summary>
        /// Starts empty and is replaced as a whole by each LoadRecentEvents call, so
        /// UnsentEventsMessage reports no recent events until a load has run.
        /// </summary>
        public List<RecentHealthEventDateGroupModel> RecentEvents { get; private set; }

        public List<HealthActionGroupModel> UpcomingActions { get; private set; }

        /// <summary>
        /// Counts only the live batches built from saved events; recovered batches do not
        /// contribute.
        /// </summary>
        public int UnsentEventsCount { get; private set; }

        public bool ViewRecentEvents { get; set; }

        public bool HasLoadedEvents { get; set; }

        public bool HasLoadedActions { get; set; }

        public HealthHomeViewModel(ApplicationSettings settings, DataContext dataContext)
        {
            _dataContext = dataContext;
            _settings = settings;
            RecentEvents = new List<RecentHealthEventDateGroupModel>();
            UpcomingActions = new List<HealthActionGroupModel>();
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public string UnsentEventsMessage
        {
            get
            {
                // The empty check comes first, so an empty list gives "No recent events" whatever
                // the count. Otherwise a count of 1 gives "1 unsent event" and a count of 3 gives
                // "3 unsent events".
                if (RecentEvents.Count == 0)
                {
                    return "No recent events";
                }
                else if (UnsentEventsCount < 1)
                {
                    return "All events uploaded";
                }
                return $"{UnsentEventsCount} unsent event{(UnsentEventsCount == 1 ? string.Empty : "s")}";
            }
        }

        public int DosesDueTodayCount { get; private set; }

        public int DosesCompletedTodayCount { get; private set; }

        public string DueTreatmentsMessage
        {
            get
            {
                // A count of 1 gives "1 treatment due today" and 2 gives "2 treatments due today";
                // overdue doses are included in the count (see LoadUpcomingActions).
                if (DosesDueTodayCount == 0)
                {
                    return "No treatments due today";
                }
                return $"{DosesDueTodayCount} treatment{(DosesDueTodayCount == 1 ? string.Empty : "s")} due today";
            }
        }

        public string CreateRecordText => "Create health record";

        public void LoadRecentEvents()
        {
            if (CurrentHerd == null)
            {
                return;
            }

            // Saved health events for the herd; each one becomes or joins a live batch below.
            var savedEvents = _dataContext.AnimalEvents.GetAllHealthEvents(CurrentHerd.AnimalGroupBPNumber);

            // Stored health-record batches are grouped by the exact EventDate of each batch's
            // first event, so every batch must hold at least one event. Within a group, events are
            // flattened and deduplicated by Id, keeping the copy with the latest CreatedDate. For
            // example, two copies of one Id created at 09:00 and 10:00 keep the 10:00 copy.
            var recentHealthEvents = _dataContext.EventBatches.GetBatchesByType(CurrentHerd.AnimalGroupBPNumber, EventType.HealthRecord)
                .GroupBy(x => x.Events.First().EventDate)
                .Select(x => new
                {
                    Date = x.Key,
                    Events = x.Select(x => x.Events).SelectMany(x => x).GroupBy(x => x.Id).Select(group => group.OrderBy(e => e.CreatedDate).Last()).ToList(),
                    BatchIds = x.Select(batch => batch.Id).ToArray(),
                });
            // The same shaping for dry-off batches, but only those whose first event carries a
            // treatment with a non-empty treatment code are kept.
            var recentDryOffEvents = _dataContext.EventBatches.GetBatchesByType(CurrentHerd.AnimalGroupBPNumber, EventType.DryOff)
                .Where(x => !string.IsNullOrEmpty((x.Events.First() as DryOffEvent).Treatment?.Data.TreatmentCode))
                .GroupBy(x => x.Events.First().EventDate)
                .Select(x => new
                {
                    Date = x.Key,
                    Events = x.Select(x => x.Events).SelectMany(x => x).GroupBy(x => x.Id).Select(group => group.OrderBy(e => e.CreatedDate).Last()).ToList(),
                    BatchIds = x.Select(batch => batch.Id).ToArray(),
                });

            var eventNumber = 0;
            var recentEventGroups = new List<RecentHealthEventDateGroupModel>();

            // Maps a saved health event's Id to the dry-off event linked to it, so a treatment
            // given at dry-off is shown as that dry-off rather than as a plain health record.
            var treatmentsLinkedToDryOffEvents = _dataContext.AnimalEvents.GetLinkedEvents<DryOffEvent>(savedEvents.Select(x => x.Id));
            foreach (var e in savedEvents)
            {
                DryOffEvent dayOff = null;
                if (treatmentsLinkedToDryOffEvents.ContainsKey(e.Id))
                {
                    // The linked dry-off gets this health event attached as its Treatment, and
                    // that dry-off is what goes into the batch instead of the bare health event.
                    dayOff = treatmentsLinkedToDryOffEvents[e.Id];

                    // Simulate a dryoff with a treatment
                    dayOff.Treatment = e as HealthEvent;
                }

                // The event wrapped here (the dry-off when linked, else the saved event) decides
                // the batch's EventType, which the merge checks below rely on.
                var eventBatch = new RecentHealthEventBatchViewModel(new List<AnimalEvent> { dayOff ?? e });

                // Days are matched on local calendar date, so events at different times of the
                // same local day share one group. The group keeps the EventDate of the first event
                // that created it.
                var recentEventGroup = recentEventGroups.FirstOrDefault(x => x.EventDate.ToLocalTime().Date == e.EventDate.ToLocalTime().Date);
                if (recentEventGroup == null)
                {
                    recentEventGroup = new RecentHealthEventDateGroupModel
                    {
                        EventDate = e.EventDate,
                        Batches = new List<RecentHealthEventBatchViewModel>(),
                        RecoveredBatches = new List<RecoveredHealthEventBatchViewModel>(),
                        RecoveredDryOffTreatmentBatches = new List<RecoveredHealthEventBatchViewModel>(),
                    };
                    recentEventGroups.Add(recentEventGroup);
                }

                // Health and dry-off batches are looked up separately, so an event only merges
                // into an existing batch of its own type that Matches it.
                var currentBatch = recentEventGroup.Batches.FirstOrDefault(b => b.EventType == EventType.HealthRecord && b.Matches(eventBatch));
                var currentDryOffBatch = recentEventGroup.Batches.FirstOrDefault(b => b.EventType == EventType.DryOff && b.Matches(eventBatch));               

                if (eventBatch.EventType == EventType.HealthRecord && currentBatch != null)
                {
                    currentBatch.Events.Add(e as HealthEvent);
                }
                else if (eventBatch.EventType == EventType.DryOff && currentDryOffBatch != null)
                {
                    currentDryOffBatch.Events.Add(dayOff);
                }
                else
                {
                    // No matching batch of the same type exists, so the wrapped event starts a new
                    // batch in this day group.
                    recentEventGroup.Batches.Add(eventBatch);
                }

                eventNumber += e.AssociatedAnimals.Count(x => x.Status != EventStatus.Uploaded);
            }

            foreach (var p in recentHealthEvents)
            {
                // SingleOrDefault holds because every loop adds a group only when none exists for
                // that local date, keeping one group per local day.
                var recentEventGroup = recentEventGroups.SingleOrDefault(m => m.EventDate.ToLocalTime().Date == p.Date.ToLocalTime().Date);
                if (recentEventGroup == null)
                {
                    // This group's EventDate is set from the local-time conversion of the batch
                    // date.
                    recentEventGroup = new RecentHealthEventDateGroupModel
                    {
                        EventDate = p.Date.ToLocalTime(),
                        Batches = new List<RecentHealthEventBatchViewModel>(),
                        RecoveredBatches = new List<RecoveredHealthEventBatchViewModel>(),
                        RecoveredDryOffTreatmentBatches = new List<RecoveredHealthEventBatchViewModel>(),
                    };
                    recentEventGroups.Add(recentEventGroup);
                }

                // Recovered health-record batches keep their stored batch Ids so an edit can refer
                // back to them.
                recentEventGroup.RecoveredBatches.Add(new RecoveredHealthEventBatchViewModel(p.Events, p.BatchIds));
            }

            foreach (var p in recentDryOffEvents)
            {
                var recentEventGroup = recentEventGroups.SingleOrDefault(m => m.EventDate.ToLocalTime().Date == p.Date.ToLocalTime().Date);
                if (recentEventGroup == null)
                {
                    recentEventGroup = new RecentHealthEventDateGroupModel
                    {
                        EventDate = p.Date.ToLocalTime(),
                        Batches = new List<RecentHealthEventBatchViewModel>(),
                        RecoveredBatches = new List<RecoveredHealthEventBatchViewModel>(),
                        RecoveredDryOffTreatmentBatches = new List<RecoveredHealthEventBatchViewModel>(),
                    };
                    recentEventGroups.Add(recentEventGroup);
                }

                // Recovered dry-off batches go into their own list, separate from recovered
                // health-record batches.
                recentEventGroup.RecoveredDryOffTreatmentBatches.Add(new RecoveredHealthEventBatchViewModel(p.Events, p.BatchIds));
            }

            // Newest day first.
            recentEventGroups = recentEventGroups.OrderByDescending(s => s.EventDate).ToList();

            RecentEvents = recentEventGroups;
            // Sums UnsentEventCount over live batches only; a null Batches list counts as zero.
            UnsentEventsCount = recentEventGroups.Sum(p => p.Batches?.Sum(b => b.UnsentEventCount) ?? 0);
            HasLoadedEvents = true;
        }

        /// <summary>
        /// Replaces the session's current batch with a new one wrapping exactly the given events.
        /// </summary>
        public void SelectEventBatch(List<AnimalEvent> events)
        {
            _session.CurrentEventBatch = new EventBatch
            {
                Events = events
            };
        }

        public void LoadUpcomingActions()
        {
            if (CurrentHerd == null)
            {
                return;
            }

            // Pending doses for the herd; each becomes one action below.
            var doses = _dataContext.HealthRecords.GetAllPendingDoses(CurrentHerd.AnimalGroupBPNumber);

            // Counts doses whose local planned date is today or earlier, so a dose planned for
            // yesterday and still pending counts as due today.
            DosesDueTodayCount = doses.Count(x => x.PlannedTime.ToLocalTime().Date <= DateTime.Now.Date);

            var upcomingActions = new List<HealthActionGroupModel>();
            foreach (var d in doses)
            {
                var action = new HealthActionModel(d);

                // Actions are grouped by the date of each action's EventDate, in the order the
                // doses arrive.
                var actionGroup = upcomingActions.FirstOrDefault(x => x.EventDate.Date == action.EventDate.Date);
                if (actionGroup == null)
                {
                    actionGroup = new HealthActionGroupModel
                    {
                        EventDate = action.EventDate.ToLocalTime().Date
                    };
                    upcomingActions.Add(actionGroup);
                    // Only the action that opens a new day group is marked to show the header.
                    action.ShowHeader = true;
                }

                actionGroup.Actions.Add(action);
            }

            UpcomingActions = upcomingActions;
            HasLoadedActions = true;
        }

        /// <summary>
        /// CreatedDate is stored in local time and EventDate in UTC. An empty batch is put in the
        /// session so no earlier batch carries over into the new record. CurrentHerd must be set
        /// first.
        /// </summary>
        public void StartHealthEvent()
        {
            var newEvent = new HealthEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.ToUniversalTime(),
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
                EventType = EventType.HealthRecord,
            };

            _session.CurrentEvent = newEvent;
            _session.CurrentEventBatch = new EventBatch();
        }

        /// <summary>
        /// Passes the batch's events to BeginEditForEvents, then builds a new event with a fresh Id
        /// that copies the first event's date, type and treatment data field by field. The original
        /// events stay in the session batch for comparison.
        /// </summary>
        public void BeginEditEvent(RecentHealthEventBatchViewModel eventBatch)
        {
            _dataContext.AnimalEvents.BeginEditForEvents(eventBatch.Events);

            var firstEvent = eventBatch.FirstEvent as HealthEvent;

            var currentEvent = new HealthEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = firstEvent.EventDate,
                EventType = firstEvent.EventType,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
            };

            currentEvent.Data.DiagnosisCode = firstEvent.Data.DiagnosisCode;
            currentEvent.Data.DiagnosisDescription = firstEvent.Data.DiagnosisDescription;
            currentEvent.Data.TreatmentCode = firstEvent.Data.TreatmentCode;
            currentEvent.Data.TreatmentDescription = firstEvent.Data.TreatmentDescription;
            currentEvent.Data.NumberOfDoses = firstEvent.Data.NumberOfDoses;
            currentEvent.Data.DoseAmount = firstEvent.Data.DoseAmount;
            currentEvent.Data.DoseUnitOfMeasure = firstEvent.Data.DoseUnitOfMeasure;
            currentEvent.Data.IsSeparated = firstEvent.Data.IsSeparated;
            currentEvent.Data.MilkWithholdingPeriod = firstEvent.Data.MilkWithholdingPeriod;
            currentEvent.Data.MilkWithholdingInDays = firstEvent.Data.MilkWithholdingInDays;
            currentEvent.Data.MeatWithholdingPeriod = firstEvent.Data.MeatWithholdingPeriod;
            currentEvent.Data.Frequency = firstEvent.Data.Frequency;
            currentEvent.Data.FrequencyInterval = firstEvent.Data.FrequencyInterval;
            currentEvent.Data.ScheduledFirstDoseDate = firstEvent.Data.ScheduledFirstDoseDate;
            currentEvent.Data.FirstDoseGiven = firstEvent.Data.FirstDoseGiven;
            currentEvent.Data.Treatment = firstEvent.Data.Treatment;

            _session.CurrentEvent = currentEvent;
            // A second copy of the new event, made with both CopyFrom flags false, is kept as
            // CurrentUnsentEvent alongside the event being edited.
            _session.CurrentUnsentEvent = HealthEvent.CopyFrom(currentEvent, false, false);
            _session.CurrentEventBatch = new EventBatch
            {
                Events = eventBatch.Events,
            };
            _session.IsEditingUnsent = true;
        }

        public void BeginEditDryOffEvent(RecentHealthEventBatchViewModel eventBatch)
        {
            // Every event in the batch must carry its linked treatment; if any lacks one, the
            // error is logged and the session is left unchanged.
            if (eventBatch.Events.Any(x => (x as DryOffEvent).Treatment == null))
            {
                var ex = new Exception("Attempted editing dryoff without ghost treatment");
                LogHelper.Error("DryOffHomeViewModel", ex);
                return;
            }
            // Both the dry-off events and their attached treatments are passed to
            // BeginEditForEvents.
            _dataContext.AnimalEvents.BeginEditForEvents(eventBatch.Events.Union(eventBatch.Events.Select(x => (x as DryOffEvent).Treatment)));

            var firstEvent = eventBatch.FirstEvent as DryOffEvent;

            // The new dry-off gets a copy of the first event's treatment rather than the same
            // instance.
            var currentEvent = new DryOffEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = firstEvent.EventDate,
                EventType = firstEvent.EventType,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
                Treatment = HealthEvent.CopyFrom(firstEvent.Treatment, false, false),
            };

            currentEvent.Data.Reason = firstEvent.Data.Reason;

            _session.CurrentEvent = currentEvent;

            // Only events whose status with treatment is editable are recorded. The query is
            // deferred and enumerated twice below.
            var editableEvents = eventBatch.Events.Cast<DryOffEvent>().Where(x => x.StatusWithTreatment.IsEditable());

            // Linked Ids are recorded only for editable dry-offs whose treatment has a non-empty
            // treatment code.
            _session.CurrentEventBatch = new EventBatch
            {
                Events = eventBatch.Events,
                OriginalEditableEventIds = editableEvents
                    .Select(x => x.Id)
                    .ToList(), 
                OriginalEditableLinkedEventIds = editableEvents
                    .Where(x => x.Treatment != null && !string.IsNullOrEmpty(x.Treatment.Data.TreatmentCode))
                    .Select(x => x.Treatment.Id)
                    .ToList(),
            };

            _session.IsEditingUnsent = true;
        }

        /// <summary>
        /// Unlike the live-batch edits, no BeginEditForEvents call is made here. The new event
        /// copies the first recovered event's raw data. With no events, the date falls back to
        /// today's local midnight converted to UTC.
        /// </summary>
        public void BeginEditRecoveredEvent(RecoveredHealthEventBatchViewModel recentEventsModel)
        {
            var currentEvent = new HealthEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.HealthRecord,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
                DataRaw = recentEventsModel.Events?.FirstOrDefault()?.DataRaw
            };

            _session.CurrentEvent = currentEvent;

            var unsentEvents = recentEventsModel.Events;
            // Starts with no original editable Ids and carries the recovered batch Ids, which the
            // recovering flag set below goes with.
            _session.CurrentEventBatch = new EventBatch
            {
                Events = unsentEvents,
                RecoveredBatchIds = recentEventsModel.BatchIds,
                OriginalEditableEventIds = new List<Guid>(),
            };
            _session.IsEditingUnsent = true;
            _session.IsRecoveringBatch = true;
        }

        public void BeginEditRecoveredDryOffEvent(RecoveredHealthEventBatchViewModel recentEventsModel)
        {
            // The first recovered event must be a DryOffEvent with a Treatment, since both are
            // read below without checks.
            var firstEvent = recentEventsModel.FirstEvent as DryOffEvent;

            var currentEvent = new DryOffEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = firstEvent.EventDate,
                EventType = firstEvent.EventType,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
                Treatment = HealthEvent.CopyFrom(firstEvent.Treatment, false, false),
            };

            currentEvent.Data.Reason = firstEvent.Data.Reason;

            _session.CurrentEvent = currentEvent;

            var unsentEvents = recentEventsModel.Events;
            // Shaped like the recovered health-record batch: the recovered events plus their batch
            // Ids and an empty editable Id list.
            _session.CurrentEventBatch = new EventBatch
            {
                Events = unsentEvents,
                RecoveredBatchIds = recentEventsModel.BatchIds,
                OriginalEditableEventIds = new List<Guid>(),
            };
            _session.IsEditingUnsent = true;
            _session.IsRecoveringBatch = true;
        }
    }
}
