/*
 * Presents a list of animal events as one batch row on the recent dry-off list. Date, treatment,
 * reason and batch matching come from the first event, while status and upload state look at every
 * event.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentDryOffEventBatchViewModel
    {
        public List<AnimalEvent> Events { get; }

        /// <summary>
        /// Null when the list is empty or the first event is not a DryOffEvent.
        /// </summary>
        public DryOffEvent FirstEvent => Events.FirstOrDefault() as DryOffEvent;

        public RecentDryOffEventBatchViewModel(List<AnimalEvent> animalEvents)
        {
            Events = animalEvents;
        }

        public string EventDateDisplay => FirstEvent?.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        public string TreatmentDisplay => FirstEvent.Treatment?.Data.TreatmentDescription ?? string.Empty;

        public bool ShowHeader { get; set; }
        /// <summary>
        /// Each event is cast to DryOffEvent, and EventUtils combines their treatment-inclusive
        /// statuses into one landing-page status.
        /// </summary>
        public EventStatus Status => EventUtils.GetStatusForLandingPage(Events.Select(x => (x as DryOffEvent).StatusWithTreatment));

        public string AnimalSummary
        {
            get
            {
                // One event shows "Animal" plus its first animal's display ID; four events give "4
                // animals".
                string output = Events.Count == 1 ? $"Animal {FirstEvent.AssociatedAnimals.First().AnimalDisplayID}" : $"{Events.Count} animals";
                return output;
            }
        }

        public bool MultipleAnimals => Events.Count > 1;

        public bool AllUploaded => Events.All(x => (x as DryOffEvent).StatusWithTreatment == EventStatus.Uploaded);

        public bool CanViewDetails => FirstEvent.EventType == EventType.DryOff;

        /// <summary>
        /// A missing reason shows the NotSpecified description.
        /// </summary>
        public string EventSummary => FirstEvent.Data.Reason?.Description() ?? DryOffReason.NotSpecified.Description();

        public bool Matches(DryOffEvent newEvent)
        {
            // A new event is compared only against the first event, which stands for the whole
            // batch.
            return FirstEvent.MatchesForBatchingEvents(newEvent);
        }
    }
}
