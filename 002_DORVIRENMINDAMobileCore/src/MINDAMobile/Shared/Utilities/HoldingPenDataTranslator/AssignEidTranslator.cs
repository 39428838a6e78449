/*
 * Turns assign-EID event data into text for the holding pen. Summary and EventDataRows read a
 * loosely typed dictionary keyed by "Eid", "ReplacementReason" and "NaitLocationNumber", while
 * SerializeAssignEidEventData starts from a typed DTO and writes JSON. Both paths resolve the NAIT
 * location the same way: first the default-location label, then the matching location's friendly
 * name, then the bare number. Both also look up the replacement reason in the reference enums.
 * RecentActivityDataRows reuses the event-data rows unchanged.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class AssignEidTranslator
    {
        /// <summary>
        /// Returns the EID text, or an empty string when the key is absent.
        /// </summary>
        public static string Summary(Dictionary<string, object> eventData)
        {
            if (eventData.TryGetValue("Eid", out var value))
            {
                return value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Rows are added only for keys that are present, in the fixed order EID, replacement
        /// reason, NAIT location, so a dictionary with none of them yields an empty list.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            List<HoldingPenEventHelper.HoldingPenEventDataRow> rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            if (eventData.TryGetValue("Eid", out var eid))
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("New EID", eid.ToString()));
            }
            if (eventData.TryGetValue("ReplacementReason", out var replacementReason) && replacementReason != null)
            {
                // The stored reason may be either the enum's value or its description, so both are
                // compared as strings, and only enums of the EID replacement reason type are
                // considered.
                MindaEnum mindaEnum = referenceData.MindaEnums.FirstOrDefault((MindaEnum x) => x.Type == MindaEnumType.EidReplacementReason && (x.Value.ToString() == replacementReason.ToString() || x.Description == replacementReason.ToString()));
                // A reason with no matching enum is shown as its raw text.
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Replacement reason", mindaEnum != null ? mindaEnum.Description.HumanReadableString() : replacementReason.ToString()));
            }
            if (eventData.TryGetValue("NaitLocationNumber", out var naitDestinationNumber) && naitDestinationNumber != null)
            {
                // Unboxing to long requires the dictionary to hold a boxed long; a boxed int here
                // throws InvalidCastException.
                long location = (long)naitDestinationNumber;
                NaitLocation naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault((NaitLocation x) => x.NaitLocationNumber == location);
                // The default check comes first, so a default location that is also listed shows
                // "My NAIT location" rather than its friendly name. For example, location 12345,
                // when it is the default, displays "12345" and "My NAIT location" on two lines.
                if (location == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("NAIT location", $"{location}\nMy NAIT location"));
                }
                else if (naitLocation != null)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("NAIT location", $"{location}\n{naitLocation.FriendlyName}"));
                }
                else
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("NAIT location", $"{location}"));
                }
            }
            return rows;
        }

        public static string SerializeAssignEidEventData(AssignEidEventDTO eventData, EventSummaryReferenceData referenceData)
        {
            // Fields left unset keep the defaults of AssignEidEventData.
            AssignEidEventData local = new AssignEidEventData();
            if (eventData.Eid != null)
            {
                local.Eid = eventData.Eid;
            }
            if (eventData.NaitLocationNumber.HasValue)
            {
                local.NaitDestinationNumber = eventData.NaitLocationNumber;
                int? naitDestinationNumber = eventData.NaitLocationNumber;
                NaitLocation naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault((NaitLocation x) => x.NaitLocationNumber == naitDestinationNumber);
                if (naitDestinationNumber == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    local.NaitDestinationName = "My NAIT location";
                }
                else if (naitLocation != null)
                {
                    // A listed location without a friendly name gets an empty name rather than
                    // null.
                    local.NaitDestinationName = naitLocation.FriendlyName ?? "";
                }
                else
                {
                    local.NaitDestinationName = $"{naitDestinationNumber}";
                }
            }
            else
            {
                // Without a location number, both the number and the name stay null in the
                // serialized data.
                local.NaitDestinationName = null;
            }
            if (eventData.ReplacementReason != null)
            {
                MindaEnum mindaEnum = referenceData.MindaEnums.FirstOrDefault((MindaEnum x) => x.Type == MindaEnumType.EidReplacementReason && (x.Value.ToString() == eventData.ReplacementReason.ToString() || x.Description == eventData.ReplacementReason.ToString()));
                // The whole matched enum is stored, not just its value, and this is null when
                // nothing matches.
                local.ReplacementReason = mindaEnum;
            }
            return JsonConvert.SerializeObject(local);
        }

        /// <summary>
        /// Produces the same rows as the holding-pen event view.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            return EventDataRows(eventData, referenceData);
        }
    }
}
