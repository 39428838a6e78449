/*
 * Turns a name-change event into a summary line and one display row. A missing, null, non-string
 * or whitespace-only "Name" is reported as the name being removed.
 */
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator;

public static class NameTranslator
{
    public static string Summary(Dictionary<string, object> eventData)
    {
        // `as string` yields null for a non-string value, so such a value counts as a removal
        // rather than being converted.
        if (eventData.TryGetValue("Name", out var nameData) && !string.IsNullOrWhiteSpace(nameData as string))
        {
            return $"New name: {nameData}";
        }
        return "Name removed";
    }

    public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(
        Dictionary<string, object> eventData,
        EventSummaryReferenceData referenceData)
    {
        var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

        if (eventData.TryGetValue("Name", out var nameData) && !string.IsNullOrWhiteSpace(nameData as string))
        {
            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Name", nameData as string));
        }
        else
        {
            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Name", "Name removed"));
        }

        return rows;
    }

    /// <summary>
    /// Recent activity reuses the detail row unchanged.
    /// </summary>
    public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(
        Dictionary<string, object> eventData,
        EventSummaryReferenceData referenceData)
        => EventDataRows(eventData, referenceData);
}
