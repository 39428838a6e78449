/*
 * Builds the home screen's list of recent Assign EID activity for the session's current herd, and
 * starts new or edit sessions for that screen. LoadRecentEvents merges locally stored events and
 * stored batches into one group per local calendar day, newest day first. StartAssignEidEvent and
 * the two BeginEdit methods put a fresh event and an EventBatch into the shared
 * ApplicationSession, set its editing flags, and read CurrentHerd, so a herd must already be
 * chosen. Later screens read these session values back.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class AssignEidHomeViewModel
    {
        private readonly string AssignEid = string.Format("{0} {1}", MobileAppConstants.TAG, "AssignEidHomeViewModel");

        private DataContext _dataContext;

        /// <summary>
        /// Resolved from the IoC container on every access rather than stored, so it always
        /// reflects the instance the container currently returns.
        /// </summary>
        private ApplicationSession _session
        {
            get { return IoC.Get<ApplicationSession>(); }
        }

        public AssignEidHomeViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
            RecentEvents = new List<RecentAssignEidDateGroupModel>();
        }

        public List<RecentAssignEidDateGroupModel> RecentEvents { get; private set; }

        public int UnsentEventsCount { get; private set; }

        public bool HasLoadedEvents { get; set; }

        public Herd CurrentHerd
        {
            get { return _session.CurrentHerd; }
        }

        /// <summary>
        /// An empty RecentEvents list wins over the count. With a count of 1 the text is "1 unsent
        /// event"; with 3 it is "3 unsent events".
        /// </summary>
        public string UnsentEventsMessage
        {
            get
            {
                if (RecentEvents.Count == 0)
                {
                    return "No recent events";
                }
                if (UnsentEventsCount < 1)
                {
                    return "All events uploaded";
                }
                return string.Format(
                    "{0} unsent event{1}",
                    UnsentEventsCount, (UnsentEventsCount == 1 ? string.Empty : "s"));
            }
        }

        public void LoadRecentEvents()
        {
            // With no herd, nothing is loaded and RecentEvents, UnsentEventsCount and
            // HasLoadedEvents keep their previous values.
            if (CurrentHerd == null)
            {
                return;
            }

            // Sorted newest EventDate first, then oldest CreatedDate first. The loop below
            // therefore creates day groups and batches in that order.
            var localEvents = _dataContext.AnimalEvents
                .GetAllAssignEidEvents(CurrentHerd.AnimalGroupBPNumber)
                .OrderByDescending(x => x.EventDate)
                .ThenBy(x => x.CreatedDate).ToList();

            // Get all batches
            var batches = _dataContext.EventBatches
                .GetBatchesByType(CurrentHerd.AnimalGroupBPNumber, EventType.AssignEid)
                .GroupBy(x => x.Events.First().EventDate)
                .Select(x => new
                {
                    Date = x.Key,
                    Events = x.SelectMany(b => b.Events)
                        .Cast<AssignEidEvent>()
                        .GroupBy(e => e.Id)
                        .Select(group => group.OrderBy(e => e.CreatedDate).Last()).ToList(),
                    BatchIds = x.Select(batch => batch.Id).ToArray()
                });

            var unsentEventsCount = 0;
            var recentEventsList = new List<RecentAssignEidDateGroupModel>();

            foreach (var e in localEvents)
            {
                // Each event is wrapped as a one-event batch model so that Matches can compare it
                // against the batches already in its day group.
                var eventBatch = new RecentAssignEidBatchModel(new List<AssignEidEvent> { e });

                // Groups are matched on the local calendar day, not the exact timestamp. The first
                // event of a day sets the group's Date to its stored EventDate.
                var eventGroup = recentEventsList
                    .FirstOrDefault(x => x.Date.ToLocalTime().Date == e.EventDate.ToLocalTime().Date);

                if (eventGroup == null)
                {
                    eventGroup = new RecentAssignEidDateGroupModel
                    {
                        Date = e.EventDate,
                        Batches = new List<RecentAssignEidBatchModel>(),
                        RecoveredBatches = new List<RecoveredAssignEidBatchModel>()
                    };
                    recentEventsList.Add(eventGroup);
                }

                // A matching batch absorbs the event; otherwise the one-event model becomes a new
                // batch in the group.
                var batch = eventGroup.Batches.FirstOrDefault(b => b.Matches(eventBatch));
                if (batch != null)
                {
                    batch.Events.Add(e);
                }
                else
                {
                    eventGroup.Batches.Add(eventBatch);
                }

                unsentEventsCount += e.AssociatedAnimals.Count(x => x.Status != EventStatus.Uploaded);
            }

            // The batches query is lazy and runs here. Each entry joins the batches whose first
            // event has the same exact EventDate, and keeps one copy per event Id, namely the one
            // with the latest CreatedDate.
            foreach (var batch in batches)
            {
                // Both loops add a group only when none exists for that local day, so at most one
                // group matches and SingleOrDefault does not throw.
                var eventGroup = recentEventsList
                    .SingleOrDefault(m => m.Date.ToLocalTime().Date == batch.Date.ToLocalTime().Date);

                if (eventGroup == null)
                {
                    // Groups created only from stored batches keep the date already converted to
                    // local time, whereas groups from local events keep EventDate as stored.
                    eventGroup = new RecentAssignEidDateGroupModel
                    {
                        Date = batch.Date.ToLocalTime(),
                        Batches = new List<RecentAssignEidBatchModel>(),
                        RecoveredBatches = new List<RecoveredAssignEidBatchModel>()
                    };
                    recentEventsList.Add(eventGroup);
                }

                eventGroup.RecoveredBatches.Add(new RecoveredAssignEidBatchModel(batch.Events, batch.BatchIds));
            }

            recentEventsList = recentEventsList
                .OrderByDescending(s => s.Date)
                .ToList();

            RecentEvents = recentEventsList;
            // Only batches built from local events are counted. Recovered batches add nothing, and
            // a null Batches list adds 0.
            UnsentEventsCount = recentEventsList.Sum(p => p.Batches?.Sum(b => b.UnsentEventCount) ?? 0);
            // Set only after a full load; the early return for a missing herd leaves it unchanged.
            HasLoadedEvents = true;
        }

        public AnimalEvent CurrentEvent => _session.CurrentEvent;

        /// <summary>
        /// Queues the action on the thread pool. Being virtual, a subclass can change how the work
        /// is scheduled.
        /// </summary>
        protected virtual void RunOnBackgroundThread(Action action) =>
            ThreadPool.QueueUserWorkItem(context => action());

        public void StartAssignEidEvent()
        {
            // The date is today's local midnight converted to UTC; for example, midnight at UTC+12
            // is stored as 12:00 UTC on the previous day. A null CurrentHerd throws here.
            _session.CurrentEvent = new AssignEidEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.AssignEid,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
            // A new empty batch replaces whatever batch the session held before.
            _session.CurrentEventBatch = new EventBatch();
        }

        public void BeginEditEvent(RecentAssignEidBatchModel recentEventsModel)
        {
            // The original events are marked for editing in the data context before the session is
            // pointed at the edit.
            _dataContext.AnimalEvents.BeginEditForEvents(recentEventsModel.Events);

            // The edit is a new event with its own Id. Its date comes from the first original
            // event, or today's date in UTC when there are no events.
            var editedEvent = new AssignEidEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = (recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime()),
                EventType = EventType.AssignEid,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };

            // The destination values are copied from the first original event, and are null when
            // the model has no events.
            editedEvent.Data.NaitDestinationName = recentEventsModel.Events?.FirstOrDefault()?.Data.NaitDestinationName;
            editedEvent.Data.NaitDestinationNumber = recentEventsModel.Events?.FirstOrDefault()?.Data.NaitDestinationNumber;
            _session.CurrentEvent = editedEvent;
            // The original events stay in the session batch so that later steps can reach them
            // alongside the new edited event.
            var eventBatch = recentEventsModel.Events?.ToList<AnimalEvent>();
            _session.CurrentEventBatch = new EventBatch()
            {
                Events = eventBatch
            };

            _session.IsEditingUnsent = true;
        }

        public void BeginEditRecoveredEvent(RecoveredAssignEidBatchModel recentEventsModel)
        {
            // Follows BeginEditEvent but does not call BeginEditForEvents. The batch also carries
            // the recovered batch Ids and an empty OriginalEditableEventIds list.
            var editedEvent = new AssignEidEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = (recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime()),
                EventType = EventType.AssignEid,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };

            editedEvent.Data.NaitDestinationName = recentEventsModel.Events?.FirstOrDefault()?.Data.NaitDestinationName;
            editedEvent.Data.NaitDestinationNumber = recentEventsModel.Events?.FirstOrDefault()?.Data.NaitDestinationNumber;

            _session.CurrentEvent = editedEvent;
            var eventBatch = recentEventsModel.Events?.ToList<AnimalEvent>();
            _session.CurrentEventBatch = new EventBatch()
            {
                Events = eventBatch,
                RecoveredBatchIds = recentEventsModel.BatchIds,
                OriginalEditableEventIds = new List<Guid>()
            };

            _session.IsEditingUnsent = true;
            // Only this method sets IsRecoveringBatch; BeginEditEvent does not clear it.
            _session.IsRecoveringBatch = true;
        }
    }
}
