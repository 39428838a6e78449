/*
 * Builds the liveweight home screen's list of recent weighing days for the session's current herd,
 * and starts new or edited liveweight events in the shared application session. LoadRecentEvents
 * merges stored liveweight events with events recovered from saved event batches into one group
 * per date, newest first, and counts animals not yet uploaded; UnsentEventsMessage reads that
 * result. Each Start and BeginEdit method replaces the session's CurrentEvent and
 * CurrentEventBatch.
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
using DORVIREN.MINDAMobile.Core.Utilities;
using System.Threading;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class LiveweightHomeViewModel
    {
        private DataContext _dataContext;
        /// <summary>
        /// Resolved from the IoC container on every read rather than held, so CurrentHerd and
        /// CurrentEvent follow whatever session the container returns at that moment.
        /// </summary>
        private ApplicationSession _session { get { return IoC.Get<ApplicationSession>(); } }

        public bool HasLoadedEvents { get; set; }
        public List<RecentLiveweightEventDateGroupModel> RecentEvents { get; private set; }
        /// <summary>
        /// Counts associated animals, not events, whose status is anything but Uploaded, taken only
        /// from stored events and not from recovered ones.
        /// </summary>
        public int UnsentEventsCount { get; private set; }
        public LiveweightHomeViewModel(DataContext dataContext) 
        {
            _dataContext = dataContext;
            RecentEvents = new List<RecentLiveweightEventDateGroupModel>();
        }

        public Herd CurrentHerd { get { return _session.CurrentHerd; } }
        public string UnsentEventsMessage 
        { 
            get 
            {
                // The empty check comes first, so with no groups the message is "No recent events"
                // although the count is also zero.
                if (this.RecentEvents.Count == 0) 
                { 
                    return "No recent events"; 
                }
                if (this.UnsentEventsCount < 1) 
                { 
                    return "All events uploaded"; 
                }
                // Example: a count of 1 gives "1 unsent event" and a count of 3 gives "3 unsent
                // events".
                return $"{this.UnsentEventsCount} unsent event{(this.UnsentEventsCount == 1 ? string.Empty : "s")}";
            } 
        }

        public void LoadRecentEvents()
        {
            // Without a herd nothing is loaded, and RecentEvents and HasLoadedEvents keep their
            // previous values.
            if (CurrentHerd == null)
            {
               return;  
            } 
            var liveweightSummaries = _dataContext.AnimalEvents.GetAllLiveweightEvents(CurrentHerd.AnimalGroupBPNumber);             
            // Groups saved liveweight batches by the EventDate of each batch's first event. Within
            // a date, the events are mapped to LiveweightEvent and only the copy with the latest
            // CreatedDate is kept for each Id. Example: event A saved at 09:00 in one batch and at
            // 10:30 in another yields just the 10:30 copy. The ids of every batch in that date are
            // kept for editing.
            var recoveredEvents = (from x in _dataContext.EventBatches.GetBatchesByType(CurrentHerd.AnimalGroupBPNumber, EventType.Liveweight) 
                                   group x by (from animalEvent in x.Events 
                                               select animalEvent.EventDate).First() into x 
                                   select new               
                                   {
                                       x.Key,
                                       Events = (from e in _dataContext.AnimalEvents.MapAnimalEventsToEventType<LiveweightEvent>(from b in x 
                                                                                                                                 from animalEvent in b.Events 
                                                                                                                                 select animalEvent) 
                                                 group e by e.Id into group1 
                                                 select (from e in @group1 
                                                         orderby e.CreatedDate 
                                                         select e)
                                                 
                                                 into @group
                                                 select @group.Last()
                                                 into group2 select group2).ToList(),               
                                       BatchIds = (from batch in x 
                                                   select batch.Id).ToArray()
                                   }).ToList();         
            
            var recentEventsByDate = new List<RecentLiveweightEventDateGroupModel>();           
            
            // One group per distinct stored EventDate; the grouping itself becomes the batch
            // model's event sequence.
            foreach (var recentDateEvent in from e in liveweightSummaries 
                                            group e by e.EventDate) 
            {                 
                recentEventsByDate.Add(new RecentLiveweightEventDateGroupModel                     
                {                         
                    Date = recentDateEvent.Key,                        
                    Liveweights = new RecentLiveweightBatchModel(recentDateEvent)                     
                });             
            }

            foreach (var couple in recoveredEvents) 
            {
                // Dates are compared in UTC, so the same instant matches even when the Kinds
                // differ; SingleOrDefault needs at most one matching group.
                RecentLiveweightEventDateGroupModel recentEventDateGroup = recentEventsByDate.SingleOrDefault((RecentLiveweightEventDateGroupModel m) => m.Date.ToUniversalTime() == couple.Key.ToUniversalTime());

                // A date that has only recovered events gets a group whose Liveweights stays null.
                if (recentEventDateGroup == null) 
                {                     
                    recentEventDateGroup = new RecentLiveweightEventDateGroupModel
                    {                         
                        Date = couple.Key,
                    };                     
                    recentEventsByDate.Add(recentEventDateGroup);             
                }

                recentEventDateGroup.LiveweightsRecovered = new RecoveredLiveweightBatchModel(couple.Events, couple.BatchIds);
            }

            recentEventsByDate = (from s in recentEventsByDate 
                                  orderby s.Date descending 
                                  select s).ToList<RecentLiveweightEventDateGroupModel>();

            this.RecentEvents = recentEventsByDate;
            // Groups with no stored batch yield null, which Sum skips. Example: one group whose
            // events hold 3 animals, 1 of them Uploaded, plus a recovered-only group gives 2.
            this.UnsentEventsCount = (from p in recentEventsByDate 
                                       select p.Liveweights into o             
                                       select o?.Events?.Sum((LiveweightEvent e) => (from a in e.AssociatedAnimals
                                                                                     where a.Status != EventStatus.Uploaded 
                                                                                     select a).Count<AssociatedCow>())).Sum().GetValueOrDefault();             

            this.HasLoadedEvents = true;
            return;
        }  

        public AnimalEvent CurrentEvent { get { return _session.CurrentEvent; } }        
        /// <summary>
        /// Dereferences CurrentHerd, so a herd must be set. The date is today's local midnight
        /// converted to UTC, and the batch starts empty.
        /// </summary>
        public void StartLiveweightEvent()
        {
            _session.CurrentEvent = new LiveweightEvent 
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.Liveweight,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
            };

            _session.CurrentEventBatch = new EventBatch();
        }
        public void BeginEditEvent(RecentLiveweightBatchModel recentEventsModel)
        {
            // The data context is told about the edited events before the session's event and
            // batch are replaced.
            _dataContext.AnimalEvents.BeginEditForEvents(recentEventsModel.Events);

            // The editing target is a fresh event with a new Id, dated like the first edited event
            // or today when there is none.
            _session.CurrentEvent = new LiveweightEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.Liveweight,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
            };

            _session.CurrentEventBatch = new EventBatch {
                Events = recentEventsModel.Events?.ToList<AnimalEvent>()
            };

            _session.IsEditingUnsent = true;
               
        } 
        /// <summary>
        /// Like BeginEditEvent but with no data context call; the batch also carries the source
        /// batch ids and an empty OriginalEditableEventIds list, and IsRecoveringBatch is set as
        /// well.
        /// </summary>
        public void BeginEditRecoveredEvent(RecoveredLiveweightBatchModel recentEventsModel)
        {
            _session.CurrentEvent = new LiveweightEvent 
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.Liveweight,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
            };

            _session.CurrentEventBatch = new EventBatch {
                Events = recentEventsModel.Events?.ToList<AnimalEvent>(),
                RecoveredBatchIds = recentEventsModel.BatchIds,
                OriginalEditableEventIds = new List<Guid>()
            };

            _session.IsEditingUnsent = true;
            _session.IsRecoveringBatch = true;
        }
        /// <summary>
        /// Queues the action on a thread-pool thread and returns at once; being virtual, it can be
        /// overridden by a subclass.
        /// </summary>
        protected virtual void RunOnBackgroundThread(Action action) 
        {
            ThreadPool.QueueUserWorkItem(delegate (object context) { action(); });
        }
    }
}
