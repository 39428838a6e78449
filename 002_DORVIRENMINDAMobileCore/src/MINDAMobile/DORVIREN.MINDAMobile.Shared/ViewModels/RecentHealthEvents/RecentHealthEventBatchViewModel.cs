/*
 * Wraps a list of recorded animal events as one row of a recent health events list. Date, type,
 * treatment and summary text come from the first event, while status, animal counts and upload
 * state are taken from every event. Dry-off events are read through their status with treatment
 * and their treatment's animals. Matches compares this batch's first event with another batch's
 * first event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentHealthEventBatchViewModel
    {
        public List<AnimalEvent> Events { get; }
        /// <summary>
        /// Null for an empty list; the date and treatment texts allow that, but CanViewDetails,
        /// EventType, EventSummary and Matches read it directly and need at least one event.
        /// </summary>
        public AnimalEvent FirstEvent => Events.FirstOrDefault();

        public RecentHealthEventBatchViewModel(List<AnimalEvent> animalEvents)
        {
            Events = animalEvents;
        }

        public string EventDateDisplay => FirstEvent?.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
        /// <summary>
        /// A health event gives its own treatment description, a dry-off event its treatment's
        /// description, and any other type an empty string.
        /// </summary>
        public string TreatmentDisplay => FirstEvent is HealthEvent healthEvent ? healthEvent.Data.TreatmentDescription : (FirstEvent is DryOffEvent dryOffEvent ? dryOffEvent.Treatment.Data.TreatmentDescription : string.Empty);

        public bool ShowHeader { get; set; }

        public EventStatus Status
        {
            // Each dry-off event contributes its status with treatment, every other event its
            // plain status, and the helper folds these into one landing page status.
            get { return EventUtils.GetStatusForLandingPage(Events.Select(x => (x as DryOffEvent)?.StatusWithTreatment ?? x.Status)); }
        }


        List<AnimalEvent> _applicableEvents => EventUtils.GetApplicableEvents(Events);

        public string AnimalSummary {
            get
            {
                // Counts only events the helper deems applicable: one gives "Animal" plus its
                // first animal's display ID, any other count, zero included, gives e.g. "3
                // animals".
                if (_applicableEvents.Count == 1)
                {
                    return $"Animal {_applicableEvents.First().AssociatedAnimals.First().AnimalDisplayID}";
                }
                else
                {
                    return $"{_applicableEvents.Count} animals";
                }
            }
        }

        /// <summary>
        /// True for an empty list.
        /// </summary>
        public bool AllUploaded => Events.All(x => ((x as DryOffEvent)?.StatusWithTreatment ?? x.Status) == EventStatus.Uploaded);

        public bool CanViewDetails => FirstEvent.EventType == EventType.HealthRecord || FirstEvent.EventType == EventType.DryOff;
        public EventType EventType => FirstEvent.EventType;
        public string EventSummary
        {
            get
            {
                switch (FirstEvent.EventType)
                {
                    case EventType.HealthRecord:
                        return $"Record created";
                    case EventType.CompleteHealthPlan:
                        return $"Plan complete";
                    case EventType.GiveDose:
                    return ((FirstEvent as GiveDoseEvent)).Data.DoseSummary;
                    case EventType.AddDose:
                        return "Additional dose";
                    case EventType.DryOff:
                       return "Dry off treatment";
                    default:
                        return FirstEvent.EventType.Description();
                }
            } 
        }

        /// <summary>
        /// Counts not-yet-uploaded animals across all events, using a dry-off's treatment animals;
        /// events with 2 and 3 animals, one uploaded, give 4.
        /// </summary>
        public int UnsentEventCount => Events.Sum(e => (e is DryOffEvent dryOffEvent ? dryOffEvent.Treatment : e).AssociatedAnimals.Count(a => a.Status != EventStatus.Uploaded));

        /// <summary>
        /// Only health record and dry-off batches can match; every other type returns false.
        /// </summary>
        public bool Matches(RecentHealthEventBatchViewModel newEventBatch)
        {
            if (EventType == EventType.HealthRecord)
                return (FirstEvent as HealthEvent)?.MatchesForBatchingEvents(newEventBatch.FirstEvent as HealthEvent) ?? false;
            if (EventType == EventType.DryOff)
                return (FirstEvent as DryOffEvent)?.MatchesForBatchingEvents(newEventBatch.FirstEvent as DryOffEvent) ?? false;
            return false;
        }
    }
}
