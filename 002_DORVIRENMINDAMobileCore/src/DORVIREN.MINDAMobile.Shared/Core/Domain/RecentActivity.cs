using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A line of the herd's recent activity as MINDA reports it.</summary>
    public class RecentActivity
    {
        [PrimaryKey]
        public int Id { get; set; }

        [Indexed]
        public string AnimalGroupBpNumber { get; set; }

        public DateTimeOffset Date { get; set; }

        public string SubmitterId { get; set; }

        public string ImpersonatorId { get; set; }

        public RecentActivityLandingPageType ActivityType { get; set; }

        /// <summary>The id of the event the activity is about.</summary>
        [Indexed]
        public Guid ActivityId { get; set; }

        public string Source { get; set; }

        public string SubmissionType { get; set; }
    }
}
