/*
 * Backs the removal home screen. LoadRecentEvents reads the current herd's removal events, newest
 * first, groups them by local calendar day and counts associated animals not yet uploaded.
 * StartRemovalEvent and BeginEditEvent place a new or existing removal event in the shared
 * ApplicationSession. That session is resolved from IoC on every access rather than stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Threading;
 
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RemovalHomeViewModel
    {
        private readonly string TAG = string.Format("{0} {1}", MobileAppConstants.TAG, "RemovalHomeViewModel");

        private DataContext _dataContext;
        private ApplicationSession _session { get { return IoC.Get<ApplicationSession>(); } }

        public List<RecentRemovalDateGroupModel> RecentEvents { get; private set; }
        public int UnsentEventsCount { get; private set; }

        public bool HasLoadedEvents { get; set; }

        public RemovalHomeViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
            RecentEvents = new List<RecentRemovalDateGroupModel>();
        }

        //Expose these objects to the UI
        public Herd CurrentHerd { get { return _session.CurrentHerd; } }

        /// <summary>
        /// For example, a count of 1 gives "1 unsent event" and 3 gives "3 unsent events". "No
        /// recent events" takes priority over the count.
        /// </summary>
        public string UnsentEventsMessage
        {
            get
            {
                if (RecentEvents.Count == 0) { return "No recent events"; }
                else if (UnsentEventsCount < 1) { return "All events uploaded"; }
                else { return string.Format("{0} unsent event{1}", UnsentEventsCount, UnsentEventsCount == 1 ? string.Empty : "s"); }
            }
        }

        public void LoadRecentEvents()
        {
            // With no herd, the previous groups, count and HasLoadedEvents are left unchanged.
            if (CurrentHerd == null) { return; }

            //Get all events and add to groups
            var events = _dataContext.AnimalEvents.GetAllRemovalEvents(CurrentHerd.AnimalGroupBPNumber).OrderByDescending(x => x.EventDate).ToList();
            var total = 0;

            var dateGroups = new List<RecentRemovalDateGroupModel>();
            foreach (var evnt in events)
            {
                var item = new RecentRemovalModel(evnt);
                // Events are compared by local date, so two events on the same local day share a
                // group even when their UTC dates differ.
                var grp = dateGroups.FirstOrDefault(x => x.Date.ToLocalTime().Date == evnt.EventDate.ToLocalTime().Date);
                if (grp == null)
                {
                    grp = new RecentRemovalDateGroupModel { Date = evnt.EventDate };
                    dateGroups.Add(grp);
                    // Because events arrive newest first, only the first event of each day creates
                    // its group, and only that item shows the day header.
                    item.ShowHeader = true;
                }
                grp.Removals.Add(item);
                // The count is of associated animals whose status is not Uploaded, not of events.
                total += evnt.AssociatedAnimals.Count(x => x.Status != EventStatus.Uploaded);
            }

            UnsentEventsCount = total;
            RecentEvents = dateGroups;
            HasLoadedEvents = true;
        }

        public AnimalEvent CurrentEvent { get { return _session.CurrentEvent; } }

        /// <summary>
        /// Virtual so a subclass can change how work is dispatched; the default queues it on the
        /// thread pool.
        /// </summary>
        protected virtual void RunOnBackgroundThread(Action action)
        {
            ThreadPool.QueueUserWorkItem(context => action());
        }

        public void StartRemovalEvent()
        {
            _session.CurrentEvent = new RemovalEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.Removal,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
        }

        public void BeginEditEvent(RecentRemovalModel recentEvent)
        {
            // The EditingUnsent status is saved before the event becomes current.
            recentEvent.Event.Status = EventStatus.EditingUnsent;
            _dataContext.AnimalEvents.Update(recentEvent.Event);
            _session.CurrentEvent = recentEvent.Event;
            _session.IsEditingUnsent = true;
        }
    }
}
