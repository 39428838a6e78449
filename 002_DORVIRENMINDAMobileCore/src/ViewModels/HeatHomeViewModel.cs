/*
 * Prepares heat event data for display. It lists the current herd's heat events grouped by local
 * calendar day, counts associated animals not yet uploaded, and counts unprocessed wearable heat
 * alerts. LoadRecentEvents must run before RecentEvents, UnsentEventsCount and UnsentEventsMessage
 * carry real values, and it also refreshes the wearable count that RecordHeatText reads.
 * StartHeatEvent and BeginEditEvent both set the shared ApplicationSession's current event. The
 * first creates a new empty heat event; the second reuses an existing one switched to editing,
 * with its alerts marked Seen. RecentHeatEventDateGroupModel and RecentHeatModel wrap the loaded
 * events for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HeatHomeViewModel
    {
        private DataContext _dataContext;
        private DateTime _wearableCutOffDateTime => DateTime.Now.GetDefaultWearableEventCutOff();

        public HeatHomeViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
            RecentEvents = new List<RecentHeatEventDateGroupModel>();
        }
        public List<RecentHeatEventDateGroupModel> RecentEvents { get; private set; }
        public int UnsentEventsCount { get; private set; }
        /// <summary>
        /// Resolved from the IoC container on each read rather than held in a field.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public Herd CurrentHerd { get { return _session.CurrentHerd; } }
        public bool HasLoadedEvents { get; set; }
        /// <summary>
        /// An empty event list takes priority over the count. Example: 2 unsent gives "2 unsent
        /// events", and 1 gives "1 unsent event".
        /// </summary>
        public string UnsentEventsMessage
        {
            get
            {
                if (RecentEvents.Count == 0)
                {
                    return "No recent events";
                }
                else if (UnsentEventsCount < 1)
                {
                    return "All events uploaded";
                }
                return string.Format("{0} unsent event{1}", UnsentEventsCount, UnsentEventsCount == 1 ? string.Empty : "s");
            }
        }

        public bool ShouldShowWearbleHeatCount => WearableHeatsCount > 0;
        public int WearableHeatsCount { get; private set; }

        public void LoadRecentEvents()
        {
            // With no herd selected it returns without changing anything, including
            // HasLoadedEvents.
            if (CurrentHerd == null) return;

            UpdateWearableHeatCount();

            // Sorted newest first, so the first event met for each day creates that day's group
            // and its heat is flagged to show the header.
            List<HeatEvent> recentEvents = _dataContext.AnimalEvents.GetAllHeatEvents(CurrentHerd.AnimalGroupBPNumber).OrderByDescending(x => x.EventDate).ToList();
            int unsent = 0;
            List<RecentHeatEventDateGroupModel> recentModels = new List<RecentHeatEventDateGroupModel>();

            foreach (var evt in recentEvents)
            {
                var heatModel = new RecentHeatModel(evt);
                // Grouping compares local calendar dates, so two events with the same UTC date can
                // land in different groups depending on the device's time zone.
                var dateModel = recentModels.FirstOrDefault(x => x.EventDate.ToLocalTime().Date == evt.EventDate.ToLocalTime().Date);
                if (dateModel == null)
                {
                    dateModel = new RecentHeatEventDateGroupModel { EventDate = evt.EventDate };
                    recentModels.Add(dateModel);
                    heatModel.ShowHeader = true;
                }

                dateModel.Heats.Add(heatModel);
                // Counts animals, not events: an event with three associated animals, one of them
                // Uploaded, adds 2.
                unsent += evt.AssociatedAnimals.Count(x => x.Status != EventStatus.Uploaded);
            }

            // Both results are assigned only after the loop, so RecentEvents is replaced by a new
            // list rather than changed in place.
            UnsentEventsCount = unsent;
            RecentEvents = recentModels;

            HasLoadedEvents = true;

        }

        public void UpdateWearableHeatCount()
        {
            if (CurrentHerd == null) return;
            // Counts every loaded alert without the per-animal filter used by
            // HeatFindAnimalsViewModel.HeatCount, so it can exceed that count when the current
            // event already holds some of those animals.
            WearableHeatsCount = _dataContext.WearableEvents.GetUnprocessedEvents(CurrentHerd.AnimalGroupBPNumber, WearableEventType.Heat, _wearableCutOffDateTime).Count;
        }

        public AnimalEvent CurrentEvent
        {
            get { return _session.CurrentEvent; }
        }

        public string RecordHeatText
        {
            get
            {
                var str = "Record heat";
                if (ShouldShowWearbleHeatCount)
                {
                    str += $" ({WearableHeatsCount})";
                }

                return str;
            }
        }

        /// <summary>
        /// EventDate is today's local midnight converted to UTC, which lines up with the local-date
        /// grouping in LoadRecentEvents. A current herd is required, because its BP number is read
        /// directly.
        /// </summary>
        public void StartHeatEvent()
        {
            var heatEvent = new HeatEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.Heat,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
            _session.CurrentEvent = heatEvent;
        }

        /// <summary>
        /// Queues the action on the thread pool and returns at once; being virtual, a subclass can
        /// replace how it runs.
        /// </summary>
        protected virtual void RunOnBackgroundThread(Action action)
        {
            ThreadPool.QueueUserWorkItem(context => action.Invoke());
        }

        /// <summary>
        /// The EditingUnsent status is saved first. Then the alerts whose ids match the event's
        /// animals are marked Seen, and the event becomes the session's current one with
        /// IsEditingUnsent set.
        /// </summary>
        public void BeginEditEvent(RecentHeatModel recentEvent)
        {
            recentEvent.Event.Status = EventStatus.EditingUnsent;
            _dataContext.AnimalEvents.Update(recentEvent.Event);
            _dataContext.WearableEvents.SetEventStatus(recentEvent.Event.AssociatedAnimals.Select(x => x.Id), WearableEventStatus.Seen);
            _session.CurrentEvent = recentEvent.Event;
            _session.IsEditingUnsent = true;
        }
    }

    public class RecentHeatEventDateGroupModel
    {
        public DateTime EventDate { get; set; }

        /// <summary>
        /// Converts the stored date to local time before formatting, matching how LoadRecentEvents
        /// groups days.
        /// </summary>
        public string EventDateDisplay
        {
            get
            {
                return EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
            }
        }

        public List<RecentHeatModel> Heats { get; set; }

        public RecentHeatEventDateGroupModel()
        {
            Heats = new List<RecentHeatModel>();
        }
    }

    public class RecentHeatModel
    {
        public HeatEvent Event;
        public RecentHeatModel(HeatEvent animalEvent)
        {
            Event = animalEvent;
        }

        public string EventDateDisplay
        {
            get
            {
                return Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
            }
        }

        public bool ShowHeader { get; set; }

        public string AnimalSummary
        {
            get
            {
                // One animal shows its display id, as in "Animal 123"; zero or several show a
                // count, as in "0 animals".
                if (Event.AssociatedAnimals.Count == 1)
                {
                    return string.Format("Animal {0}", Event.AssociatedAnimals.First().AnimalDisplayID);
                }

                return string.Format("{0} animals", Event.AssociatedAnimals.Count);
            }
        }

        public EventStatus Status
        {
            get
            {
                return Event.Status;
            }
        }

        public bool MultiAnimal
        {
            get
            {
                return Event.AssociatedAnimals.Count > 1;
            }
        }

        public List<AssociatedCow> Animals
        {
            get
            {
                return Event.AssociatedAnimals;
            }
        }

        public string EventId
        {
            get
            {
                // The "N" format gives 32 hex digits with no hyphens.
                return Event.Id.ToString("N");
            }
        }
    }
}
