/*
 * Keeps a snapshot of a holding-pen event, one row per event keyed by the event's own id. That
 * lets a RecentActivity find it through its ActivityId. The constructor copies the herd, animal,
 * raw event data and a local-time date, and maps the event type onto the landing-page type. Every
 * lookup method hands this row to RecentActivityHelper, which does the actual work.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Utilities;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>The event data kept for a recent activity, so its details show once the holding pen has let it go.</summary>
    public class RecentActivityData
    {
        public RecentActivityData()
        {
        }

        public RecentActivityData(HoldingPenEvent holdingPenEvent)
        {
            // Reusing the event id means saving the same event again targets the same primary key
            // rather than adding a second row.
            ActivityId = holdingPenEvent.Id;
            AnimalGroupBpNumber = holdingPenEvent.AnimalGroupBpNumber;
            AnimalKey = holdingPenEvent.AnimalKey;
            // The two enums share their values up to NaitOnlyFeederCalf.
            ActivityType = holdingPenEvent.EventType == HoldingPenEventType.Unknown
                ? RecentActivityLandingPageType.Unknown
                : (RecentActivityLandingPageType)holdingPenEvent.EventType;
            // The offset is dropped after converting to phone time; an event at 10:00 +00:00 on a
            // phone at +12:00 is kept as 22:00 local.
            ActivityDate = holdingPenEvent.Date.LocalDateTime;
            EventData = holdingPenEvent.EventData;
            // This must run after ActivityType is set, because the helper is given the mapped type
            // rather than the raw event type.
            PreferredId = RecentActivityHelper.GetTagOrPurchaseAnimalIdentifier(holdingPenEvent, ActivityType);
        }

        [PrimaryKey]
        public Guid ActivityId { get; set; }

        [Indexed]
        public string AnimalGroupBpNumber { get; set; }

        public int? AnimalKey { get; set; }

        public RecentActivityLandingPageType ActivityType { get; set; }

        public DateTime ActivityDate { get; set; }

        public string EventData { get; set; }

        /// <summary>The animal's identifier at the time of the event.</summary>
        public string PreferredId { get; set; }

        public DateTime? GetEventDate() => RecentActivityHelper.GetEventDate(this);

        public string GetMissingAnimalIdentifier(RecentActivityLandingPageType activityType) =>
            RecentActivityHelper.GetMissingAnimalIdentifier(this, activityType);

        public List<HoldingPenEventHelper.HoldingPenEventDataRow> GetRecentActivityDataRows(RecentActivityLandingPageType activityType, EventSummaryReferenceData referenceData) =>
            RecentActivityHelper.GetRecentActivityDataRows(this, activityType, referenceData);
    }
}
