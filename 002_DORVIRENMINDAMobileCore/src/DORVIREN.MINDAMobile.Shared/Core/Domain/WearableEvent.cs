using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>An event a wearable (collar) reported for an animal, such as a heat.</summary>
    public class WearableEvent
    {
        [PrimaryKey]
        public Guid EventId { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        [Indexed]
        public int AnimalKey { get; set; }

        public WearableEventType Type { get; set; }

        public WearableEventStatus Status { get; set; }

        public DateTime EventDate { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime LastDownloadedDate { get; set; }
    }
}
