/*
 * Represents a batch of Assign EID events as one landing-page entry. The date comes from the first
 * event, and the counts come from the events EventUtils judges applicable. The status combines
 * every event's status through EventUtils. When the session is NAIT-enrolled, the summary shows
 * the first event's destination. Matches compares first events to decide whether a new batch
 * belongs with this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentAssignEidBatchModel
    {
        public List<AssignEidEvent> Events;

        public string EventDateDisplay
        {
            get
            {
                // Events must hold at least one event, or First() has nothing to return.
                return Events.First().EventDate.ToLocalTime().GetDateTheWayEliLikesIt(false);
            }
        }

        public bool ShowHeader { get; set; }

        public ApplicationSession Session => IoC.Get<ApplicationSession>();

        /// <summary>
        /// Recomputed on every read, so AnimalSummary and AssignedText filter the list once for
        /// each Count() they make.
        /// </summary>
        private List<AssignEidEvent> _applicableEvents => EventUtils.GetApplicableEvents(Events);

        /// <summary>
        /// One applicable event gives "1 animal", and three give "3 animals".
        /// </summary>
        public string AnimalSummary => $"{_applicableEvents.Count()} animal{(_applicableEvents.Count() == 1 ? "" : "s")}";

        public string AssignedText
        {
            get
            {
                return $"EID{(_applicableEvents.Count() == 1 ? "" : "s")} assigned";
            }
        }

        public EventStatus Status
        {
            get
            {
                return EventUtils.GetStatusForLandingPage(
                    Events.Select(x => x.Status));
            }
        }

        public string Summary
        {
            get
            {
                if (!Session.NaitEnrolled) return AssignedText;

                // Without a destination number the summary falls back to AssignedText. A
                // destination name is still appended, for example "123 - Name".
                var summary = Events.FirstOrDefault()?.Data.NaitDestinationNumber?.ToString() ?? AssignedText;
                if (Events.FirstOrDefault()?.Data.NaitDestinationName != null) summary += " - " + Events.FirstOrDefault()?.Data.NaitDestinationName;
                return summary;
            }
        }

        public RecentAssignEidBatchModel(List<AssignEidEvent> animalEvents)
        {
            Events = animalEvents;
        }

        /// <summary>
        /// Counts associated animals not yet uploaded across all events, not the events themselves.
        /// </summary>
        public int UnsentEventCount => Events.Sum((e) => e.AssociatedAnimals.Count(a => a.Status != EventStatus.Uploaded));

        public bool Matches(RecentAssignEidBatchModel newEventBatch)
        {
            // An empty Events list on this batch gives false.
            return Events.FirstOrDefault()?.MatchesForBatchingEvents(newEventBatch.Events.FirstOrDefault()) ?? false;
        }
    }
}
