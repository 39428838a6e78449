using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>An event batch saved part way through, so it can be recovered if the app stops.</summary>
    public class SavedEventBatch
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Username { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        /// <summary>The type of the batch's events; null while it has none.</summary>
        public EventType? EventType { get; set; }

        /// <summary>The batch's events as JSON.</summary>
        public string Raw { get; set; }

        public DateTime CreatedDate { get; set; }

        [Indexed]
        public DateTime? LastModifiedTime { get; set; }

        /// <summary>The batch was finished or given up; it is no longer offered for recovery.</summary>
        public bool IsDeleted { get; set; }
    }
}
