/*
 * Builds the data for the pregnancy diagnosis home screen and starts new or edited diagnosis
 * events. LoadRecentEvents merges unsent pregnancy diagnosis events and saved event batches of
 * that type into one entry per date, sorted newest first, and counts the animals not yet uploaded.
 * The Start and BeginEdit methods put a new PregnancyDiagnosisEvent and an EventBatch into the
 * shared ApplicationSession, together with the editing flags, for later steps to read. Editing
 * looks up each event's first associated animal through the DataContext and attaches it to the
 * event. The smaller classes hold row and display data for diagnoses, mating intervals and date
 * groups.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class PregnancyDiagnosisHomeViewModel
    {
        private DataContext _dataContext;
        /// <summary>
        /// Resolved from IoC on every read rather than stored, so every access sees whatever
        /// session the container currently returns.
        /// </summary>
        private ApplicationSession _session
        {
            get { return IoC.Get<ApplicationSession>(); }
        }

        /// <summary>
        /// Starts empty and is replaced as a whole by LoadRecentEvents; until then
        /// UnsentEventsMessage reports no recent events.
        /// </summary>
        public List<RecentPregnancyDiagnosisDateGroupModel> RecentEvents { get; private set; }
        /// <summary>
        /// Counts associated animals that are not yet uploaded, not events, and only those in
        /// unsent groups.
        /// </summary>
        public int UnsentEventsCount { get; private set; }
        public bool HasLoadedEvents { get; set; }

        public PregnancyDiagnosisHomeViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
            RecentEvents = new List<RecentPregnancyDiagnosisDateGroupModel>();
        }

        public Herd CurrentHerd
        {
            get { return _session.CurrentHerd; }
        }

        public string UnsentEventsMessage
        {
            get
            {
                // An empty list is checked first, so it wins over any count. For a count of 1 the
                // text is "1 unsent event", and for 3 it is "3 unsent events".
                if (RecentEvents.Count == 0)
                    return "No recent events";
                else if (UnsentEventsCount < 1)
                    return "All events uploaded";
                else
                    return $"{UnsentEventsCount} unsent event{(UnsentEventsCount == 1 ? String.Empty : "s")}";
            }
        }

        public void LoadRecentEvents()
        {
            // Without a current herd nothing is loaded and HasLoadedEvents keeps its previous
            // value.
            if (CurrentHerd == null)
                return;
            var unSentDiagnosisEvents = _dataContext.AnimalEvents.GetAllPregnancyDiagnosisEvents(CurrentHerd.AnimalGroupBPNumber);
            // Each batch must hold at least one event, because batches are keyed by the EventDate
            // of their first event. Within a date, events sharing an Id are reduced to the copy
            // with the latest CreatedDate: copies created at 09:00 and 10:00 leave only the 10:00
            // one. The query is deferred and runs when the loop below enumerates it.
            var savedDiagnosisEvents = _dataContext.EventBatches.GetBatchesByType(CurrentHerd.AnimalGroupBPNumber, EventType.PregnancyDiagnosis)
                .GroupBy(x => x.Events.First().EventDate)
                .Select(x => new
                {
                    DateGroup = x.Key,
                    RecoveredBatchGroups = _dataContext.AnimalEvents.MapAnimalEventsToEventType<PregnancyDiagnosisEvent>(x.SelectMany(b => b.Events))
                        .GroupBy(e => e.Id)
                        .Select(group => group.OrderBy(e => e.CreatedDate).Last())
                        .ToList(),
                    BatchIds = x.Select(batch => batch.Id).ToArray()
                });
            var displayData = new List<RecentPregnancyDiagnosisDateGroupModel>();
            // One display entry per distinct EventDate among the unsent events.
            foreach (var dateGroup in unSentDiagnosisEvents.GroupBy(x => x.EventDate))
            {     
                displayData.Add(new RecentPregnancyDiagnosisDateGroupModel()
                {
                    Date = dateGroup.Key,
                    PregnancyDiagnosisGroup = new RecentPregnancyDiagnosisGroupModel(dateGroup)
                });
            }
            foreach (var recoveredDateGroup in savedDiagnosisEvents)
            {                
                // Dates are compared in UTC so that equal instants with a different DateTimeKind
                // still match. A saved date with no unsent entry gets a new entry of its own.
                var group = displayData.SingleOrDefault(m => m.Date.ToUniversalTime() == recoveredDateGroup.DateGroup.ToUniversalTime());
                if (group == null)
                {
                    group = new RecentPregnancyDiagnosisDateGroupModel() { Date = recoveredDateGroup.DateGroup };
                    displayData.Add(group);
                }
                // A single date can therefore carry both an unsent group and a recovered batch
                // group.
                group.PregnancyDiagnosisRecoveredBatchGroup = new RecoveredPregnancyDiagnosisGroupModel(recoveredDateGroup.RecoveredBatchGroups, recoveredDateGroup.BatchIds);                
            }           
            var sortedDiagnosisEvents = displayData.OrderByDescending(s => s.Date).ToList();
            RecentEvents = sortedDiagnosisEvents;
            // Dates that only have a recovered group add 0 through the null checks. Example: one
            // date with events holding 3 and 1 animals, where one animal is Uploaded, gives 3.
            UnsentEventsCount = sortedDiagnosisEvents.Sum(p => p.PregnancyDiagnosisGroup?.Events?.Sum(e => e.AssociatedAnimals.Count(a => a.Status != EventStatus.Uploaded)) ?? 0);
            HasLoadedEvents = true;
        }

        /// <summary>
        /// Needs a current herd, because CurrentHerd is dereferenced. EventDate is today's local
        /// midnight converted to UTC.
        /// </summary>
        public void StartPregnancyDiagnosisEvent()
        {
            _session.CurrentEvent = new PregnancyDiagnosisEvent()
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.PregnancyDiagnosis,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
            // A new empty batch, so nothing from an earlier edit carries over.
            _session.CurrentEventBatch = new EventBatch();
        }

        public void BeginEditEvent(RecentPregnancyDiagnosisGroupModel recentEventsModel)
        {
            // Marks the existing events as being edited before the replacement event is built. The
            // new event takes its date from the first existing event, or today's date if there is
            // none.
            _dataContext.AnimalEvents.BeginEditForEvents(recentEventsModel.Events);
            var newEvent = new PregnancyDiagnosisEvent()
            {
                Id = Guid.NewGuid(),                    
                CreatedDate = DateTime.Now,               
                EventDate = recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.PregnancyDiagnosis,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
            // Carries the first event's assessor over to the new event; it is null when there are
            // no events.
            newEvent.Data.Assessor = recentEventsModel.Events?.FirstOrDefault()?.Data.Assessor;
            _session.CurrentEvent = newEvent;
            var associatedEvents = AddAnimalsToRecentEvents(recentEventsModel.Events);
            // Events is null when the animal lookup failed or no events were passed.
            _session.CurrentEventBatch = new EventBatch() { Events = associatedEvents};
            _session.IsEditingUnsent = true;
        }

        /// <summary>
        /// Unlike BeginEditEvent, this does not call BeginEditForEvents. Instead it records the
        /// source batch ids and an empty OriginalEditableEventIds list, and sets IsRecoveringBatch.
        /// </summary>
        public void BeginEditRecoveredEvent(RecoveredPregnancyDiagnosisGroupModel recentEventsModel)
        {
            var newEvent = new PregnancyDiagnosisEvent()
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime(),
                EventType = EventType.PregnancyDiagnosis,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
            newEvent.Data.Assessor = recentEventsModel.Events?.FirstOrDefault()?.Data.Assessor;
            _session.CurrentEvent = newEvent;
            var associatedEvents = AddRecoveredAnimalsToRecentEvents(recentEventsModel.Events);
            _session.CurrentEventBatch = new EventBatch() { Events = associatedEvents, RecoveredBatchIds = recentEventsModel.BatchIds, OriginalEditableEventIds = new List<Guid>()};
            _session.IsEditingUnsent = true;
            _session.IsRecoveringBatch = true;
        }

        /// <summary>
        /// Mutates each event in place, setting Data.Animal from its first associated animal, and
        /// returns the same events as AnimalEvent. Returns null when events is null or when the
        /// animal lookup fails, which is logged.
        /// </summary>
        private List<AnimalEvent> AddAnimalsToRecentEvents(IEnumerable<PregnancyDiagnosisEvent> events)
        {
            if (events == null)
                return null;
            var animalKeys = events
                .Where(x => x.AssociatedAnimals.Any())
                .Select(x => x.AssociatedAnimals.First().AnimalKey);
            var animals = _dataContext.Animals.Get(animalKeys);
            if (animals == null)
            {
                var exception = new Exception("Failed getting animals for editing events");
                LogHelper.Error(nameof(PregnancyDiagnosisHomeViewModel), exception);
                return null;
            }
            // Relies on the returned animals having distinct keys, since ToDictionary rejects
            // duplicates.
            var animalLookup = animals.ToDictionary(x => x.AnimalKey);

            foreach (var diagnosisEvent in events)
            {
                var animalKey = diagnosisEvent.AssociatedAnimals.FirstOrDefault()?.AnimalKey;
                // Events with no associated animal, or whose key was not found, keep a null Animal
                // but are still returned.
                diagnosisEvent.Data.Animal = animalKey.HasValue && animalLookup.ContainsKey(animalKey.Value)
                    ? animalLookup[animalKey.Value]
                    : null;
            }

            return events.ToList<AnimalEvent>();
        }

        private List<AnimalEvent> AddRecoveredAnimalsToRecentEvents(IEnumerable<PregnancyDiagnosisEvent> events)
        {
            if (events == null)
                return null;          
            // For each animal key, keeps the Id of its most recently created event by sorting
            // newest first and taking the first of each group. Example: animal A with E1 created
            // Monday and E2 created Tuesday maps A to E2.
            var animalKeys = events
                .Where(x => x.AssociatedAnimals.Any())
                .OrderByDescending(x => x.CreatedDate)
                .Select(x => new {key = x.AssociatedAnimals.First().AnimalKey, x.Id})
                .GroupBy(x => x.key)
                .Select(x => new {AnimalKey =x.First().key, Id = x.First().Id})
                .ToDictionary(x => x.AnimalKey, x => x.Id); 
            var animals = _dataContext.Animals.Get(animalKeys.Keys); 
            if (animals == null)
            {
                var exception = new Exception("Failed getting animals for editing recovered batch events");
                LogHelper.Error(nameof(PregnancyDiagnosisHomeViewModel), exception);
                return null;
            }
            var animalLookup = animals.ToDictionary(x => x.AnimalKey);
            var associatedEvents = new List<PregnancyDiagnosisEvent>();
            foreach (var diagnosisEvent in events)
            {
                var animalKey = diagnosisEvent.AssociatedAnimals.FirstOrDefault()?.AnimalKey;
                // Only the event chosen for its animal is kept; older events for the same animal
                // are dropped.
                if (animalKey.HasValue && animalKeys.ContainsKey(animalKey.Value) && animalKeys[animalKey.Value] == diagnosisEvent.Id)
                {
                    diagnosisEvent.Data.Animal = animalLookup.ContainsKey(animalKey.Value) ? animalLookup[animalKey.Value] : null;                   
                    associatedEvents.Add(diagnosisEvent);
                }
            }
            // Unlike AddAnimalsToRecentEvents, events whose animal could not be found are excluded
            // from the batch.
            var batchedEvents = associatedEvents.Where(x => x.Data.Animal != null);
            return batchedEvents.ToList<AnimalEvent>();
        }

    }

    /// <summary>
    /// Plain data for one diagnosed animal, with no logic of its own.
    /// </summary>
    public class PregnancyDiagnosisViewModel
    {
        public Guid EventId { get; set; }
        public string AnimalDiagnosis { get; set; }
        public string AnimalDisplay { get; set; }
        public bool IsAged { get; set; }
        public string Age { get; set; }
        public EventStatus Status { get; set; }
        public AssociatedCow Animal { get; set; }

    }

    public class PreviousMatingRowModel
    {
        public int StartDays { get; set; }
        public int? EndDays { get; set; }

        /// <summary>
        /// Days are converted to whole weeks by decimal rounding; 18 days is 2.57, which rounds to
        /// 3. A whole number of days never falls exactly on .5 of a week.
        /// </summary>
        public int? StartWeeks { get { return (int)Math.Round((decimal)StartDays / 7M, 0); } }
        /// <summary>
        /// A null EndDays gives 0, but GetLabelText only shows EndWeeks when EndDays is set.
        /// </summary>
        public int? EndWeeks { get { return (int)Math.Round((decimal)(EndDays ?? 0) / 7M, 0); } }

        public bool Disabled { get; set; }

        /// <summary>
        /// Any unit other than Day falls through to weeks. Example: StartDays 18 and EndDays 35
        /// give "18 - 35 days" or "3 - 5 weeks"; with no EndDays it shows only the start value.
        /// </summary>
        public string GetLabelText(PregnancyDiagnosisInterval ageUnit)
        {
            if (ageUnit == PregnancyDiagnosisInterval.Day)
            {
                if (EndDays == null)
                    return $"{StartDays} days";
                else
                    return $"{StartDays} - {EndDays} days";
            }
            else
            {
                if (EndDays == null)
                    return $"{StartWeeks} weeks";
                else
                    return $"{StartWeeks} - {EndWeeks} weeks";
            }
        }
    }
    /// <summary>
    /// One date in the recent list; either of its two groups may be null.
    /// </summary>
    public class RecentPregnancyDiagnosisDateGroupModel
    {
        public DateTime Date { get; set; }
       
        public string DateDisplay
        {
            // Date is converted to local time before it is formatted for display.
            get { return Date.ToLocalTime().GetDateTheWayEliLikesIt(); }
        }
        public RecentPregnancyDiagnosisGroupModel PregnancyDiagnosisGroup { get; set; }
        public RecoveredPregnancyDiagnosisGroupModel PregnancyDiagnosisRecoveredBatchGroup { get; set; }
    }
}
