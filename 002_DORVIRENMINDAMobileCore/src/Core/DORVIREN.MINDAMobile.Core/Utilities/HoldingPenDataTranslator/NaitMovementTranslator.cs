/*
 * Turns NAIT movement event data into display text, and turns the typed DTO into a stored JSON
 * record. Summary and EventDataRows read a loosely typed dictionary, while
 * SerializeNaitMovementEventData starts from the DTO. All of them label a location number from the
 * reference data in the same way: the default location first, then the friendly name of a listed
 * location, and for the destination the accredited-entity text when the number is 1. The
 * recent-activity view reuses the event rows unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class NaitMovementTranslator
    {
        public static string Summary(Dictionary<string, object> eventData)
        {
            var accreditedEntity = MobileAppConstants.AccreditedEntityText;
            // TryGetValue leaves the out value null when the key is missing, so the null check
            // below covers both a missing entry and a null one.
            eventData.TryGetValue("NaitMovementToNumber", out var toNumberString);
            if (toNumberString != null && int.TryParse(toNumberString.ToString(), out var toNumber))
            {
                // Here 1 is tested before anything else, so destination 1 always shows the
                // accredited-entity text. Any other parsed number is returned as the original
                // stored text, not as the parsed int.
                return toNumber == 1 ? accreditedEntity : $"{toNumberString}";
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Builds three rows in a fixed order: Type, From NAIT location and Destination NAIT
        /// location. Each row is still added, with an empty value, when its data is missing or
        /// unreadable, so the layout stays the same.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            // Enum.TryParse accepts either the member name or its numeric text. Anything else
            // falls through to the empty Type row.
            if (eventData.TryGetValue("MovementType", out var movementType) && movementType != null && Enum.TryParse(movementType.ToString(), out MovementType movementTypeEnum))
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Type", movementTypeEnum.ToString()));
            }
            else
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Type", ""));
            }
            
            if (eventData.TryGetValue("NaitMovementFromNumber", out var fromNaitNumber) && fromNaitNumber != null)
            {
                var fromNaitNumberLong = (long)fromNaitNumber;
                var fromNaitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == fromNaitNumberLong);
                // The default-location match wins over a listed friendly name, so the home
                // location reads "My NAIT location" even when it is also in the list. The number
                // and the label are separated by a newline.
                if (fromNaitNumberLong == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", $"{fromNaitNumberLong}\nMy NAIT location"));
                }
                else if (fromNaitLocation != null)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", $"{fromNaitNumberLong}\n{fromNaitLocation.FriendlyName}"));
                }
                else
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", $"{fromNaitNumberLong}"));
                }
            }
            else
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", ""));
            }
            
            if (eventData.TryGetValue("NaitMovementToNumber", out var toNaitNumber) && toNaitNumber != null && int.TryParse(toNaitNumber.ToString(), out var toNaitNumberInt))
            {
                var toNaitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == toNaitNumberInt);

                // Unlike Summary, this checks the default location and the listed locations before
                // 1. So the accredited-entity text appears only when 1 matches neither.
                if (toNaitNumberInt == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", $"{toNaitNumberInt}\nMy NAIT location"));
                }
                else if (toNaitLocation != null)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", $"{toNaitNumberInt}\n{toNaitLocation.FriendlyName}"));
                }
                else 
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", toNaitNumberInt == 1 ? MobileAppConstants.AccreditedEntityText : toNaitNumber.ToString()));
                }
            }
            else 
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", ""));
            }
            
            
            return rows;
        }
        
        /// <summary>
        /// Builds a NaitMovementEventData from the DTO and returns its JSON text. Each location
        /// number is stored beside the label resolved from the current reference data.
        /// </summary>
        public static string SerializeNaitMovementEventData(NaitMovementEventDTO eventData, EventSummaryReferenceData referenceData)
        {
            // Enum.Parse throws on a movement type that is not a MovementType member, unlike the
            // TryParse used when reading rows. The switch arms are tried from top to bottom. For
            // the destination, the 1 arm is reached only when the number is neither the default
            // location nor a listed one, and a null number or no match gives "".
            var naitMovementData = new NaitMovementEventData
                                   {
                                       NaitMovementType = eventData.MovementType != null? (MovementType?)Enum.Parse(typeof(MovementType), eventData.MovementType) : null,
                                       NaitCurrentLocationNumber = eventData.NaitMovementFromNumber,
                                       NaitCurrentLocationName = eventData.NaitMovementFromNumber switch
                                       {
                                           not null when (eventData.NaitMovementFromNumber == referenceData.NaitDetails.DefaultNaitLocation) => "My NAIT location",
                                           not null when (referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == eventData.NaitMovementFromNumber) is { } rl) => rl.FriendlyName?? "",
                                           _ => ""
                                       },
                                       NaitDestinationNumber = eventData.NaitMovementToNumber,
                                       NaitDestinationName = eventData.NaitMovementToNumber switch
                                       {
                                           not null when (eventData.NaitMovementToNumber == referenceData.NaitDetails.DefaultNaitLocation) => "My NAIT location",
                                           not null when (referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == eventData.NaitMovementToNumber) is { } rl) => rl.FriendlyName?? "",
                                           1 => MobileAppConstants.AccreditedEntityText,
                                           _ => ""
                                       }
            };
            
            var metaData = JsonConvert.SerializeObject(naitMovementData);
            return metaData;
        }
        
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            return EventDataRows(eventData, referenceData);
        }
    }
}
