/*
 * Turns a body condition score event's data dictionary into display text: a summary string and
 * label/value rows. Both read only the "ConditionScore" entry, and both give empty output when
 * that key is absent. Recent activity rows are built by the same path as event rows.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class BodyConditionScoreTranslator
    {
        public static string Summary(Dictionary<string, object> eventData)
        {
            if (eventData.TryGetValue("ConditionScore", out var conditionScore))
            {
                return conditionScore.ToString();
            }
            return string.Empty;
        }

        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            // At most one row is produced, and a missing key yields an empty list rather than
            // null.
            if (eventData.TryGetValue("ConditionScore", out var conditionScore))
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Condition score", conditionScore.ToString()));
            }
            return rows;
        }

        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            // Recent activity shows the same single row as the full event data.
            return EventDataRows(eventData, referenceData);
        }
    }
}
