/*
 * Turns a liveweight event's loose key/value data into display text. Summary gives a one-line
 * string and EventDataRows gives a label/value list. Both read the "Weight" entry and add " kg",
 * and the recent-activity view reuses the same rows.
 */
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class LiveweightTranslator
    {
        public static string Summary(Dictionary<string, object> eventData)
        {
            if (eventData.TryGetValue("Weight", out var weight))
            {
                // A stored 412.5 gives "412.5 kg". A weight that is present but null gives " kg",
                // because the null-conditional yields null and interpolation prints it as empty. A
                // missing key gives an empty string here and an empty list in EventDataRows.
                return $"{weight?.ToString()} kg";
            }
            return string.Empty;
        }

        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            if (eventData.TryGetValue("Weight", out var weight))
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Liveweight", $"{weight?.ToString()} kg"));
            }
            return rows;
        }

        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            return EventDataRows(eventData, referenceData);
        }
    }
}
