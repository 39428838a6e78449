/*
 * Turns tag events into display text and rows for holding-pen event views, and turns a tag DTO
 * into a JSON string. Summary and EventDataRows both read only the "ManagementNumber" entry of the
 * event dictionary. RecentActivityDataRows reuses EventDataRows, so both produce identical rows.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class TagTranslator
    {
        public static string Summary(Dictionary<string, object> eventData)
        {
            // A missing key or a null value gives an empty string, not null.
            if (eventData.TryGetValue("ManagementNumber", out object managementNumber) && managementNumber != null)
            {
                return "New tag: " + managementNumber?.ToString();
            }
            return string.Empty;
        }
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            // Without a usable management number the list comes back empty; a value of 123 yields
            // the single row ("New tag", "123").
            if (eventData.TryGetValue("ManagementNumber", out object managementNumber) && managementNumber != null)
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("New tag", managementNumber.ToString()));
            }

            return rows;
        }
        public static string SerializeTagEventData(TagEventDTO eventData, EventSummaryReferenceData referenceData)
        {
           
            // Only the management number is kept, as its string form in Tag, before Newtonsoft
            // serializes the object.
            var tagData = new TagEventData
            {
                Tag = eventData.ManagementNumber.ToString()
            };
           
            return JsonConvert.SerializeObject(tagData);
        }

        /// <summary>
        /// Recent activity takes its rows straight from EventDataRows, so changing one changes
        /// both.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData) =>
            EventDataRows(eventData, referenceData);
    }
}
