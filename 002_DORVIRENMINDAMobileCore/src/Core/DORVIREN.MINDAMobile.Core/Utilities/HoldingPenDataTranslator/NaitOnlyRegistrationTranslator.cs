/*
 * Handles NAIT-only registration events. Summary prefixes the formatted birth date, EventDataRows
 * lists the production type and the single NAIT location, and SerializeNaitOnlyRegisterEventData
 * builds the JSON record from the typed DTO. Location labels follow the same rules as the other
 * NAIT translators: the default location reads "My NAIT location" and a listed location shows its
 * friendly name. There is no accredited-entity case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class NaitOnlyRegistrationTranslator
    {
        public static string Summary(Dictionary<string, object> eventData)
        {
            // Gives "Birth date: Unknown" when BirthDate cannot read a date.
            return "Birth date: " + BirthDate(eventData); 
        }
        
        public static string BirthDate(Dictionary<string, object> eventData)
        {
            if (eventData.TryGetValue("BirthDate", out var birthDateString) && birthDateString != null && DateTime.TryParse(birthDateString.ToString(), out var birthDate))
            {
                // The parsed date is converted to local time before formatting. A value with
                // unspecified kind is treated as UTC by ToLocalTime, so the day shown can shift.
                return birthDate.ToLocalTime().GetDateTheWayEliLikesIt();
            }
            return "Unknown";
        }
        
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            // Matches the stored production type to an enum entry by numeric value or by
            // description. A value with no match gives "Unknown", and a missing or null key gives
            // "".
            if (eventData.TryGetValue("NaitProductionType", out var productionType) && productionType != null)
            {
                var productionTypeCode = referenceData.MindaEnums.FirstOrDefault(x => x.Type == MindaEnumType.ProductionType && (x.Value.ToString() == productionType.ToString() || x.Description == productionType.ToString()));

                if (productionTypeCode != null)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Production type", productionTypeCode.Description));
                }
                else
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Production type", "Unknown"));
                }
            }
            else 
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Production type", ""));
            }

            // Reads the location from "NaitLocationNumber". The default location is checked before
            // the friendly-name list, and the number and the label are joined by a newline.
            if (eventData.TryGetValue("NaitLocationNumber", out var fromNaitNumber) && fromNaitNumber != null)
            {
                var fromNaitNumberLong = (long)fromNaitNumber;
                var naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == fromNaitNumberLong);
                if (fromNaitNumberLong == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("NAIT location", $"{fromNaitNumberLong}\nMy NAIT location"));
                }
                else if (naitLocation != null)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("NAIT location", $"{fromNaitNumberLong}\n{naitLocation.FriendlyName}"));
                }
                else
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("NAIT location", $"{fromNaitNumberLong}"));
                }
            }
            else
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", ""));
            }
            
            return rows;
        }
        

        /// <summary>
        /// Resolves the production type and the location name from the current reference data, and
        /// returns the record as JSON.
        /// </summary>
        public static string SerializeNaitOnlyRegisterEventData(NaitOnlyRegisterDTO eventData, EventSummaryReferenceData referenceData)
        {
            var productionType = referenceData.MindaEnums.FirstOrDefault(x => x.Type == MindaEnumType.ProductionType && (x.Value.ToString() == eventData.NaitProductionType || x.Description == eventData.NaitProductionType));

            // The location name starts as "" and is replaced only by the rules below. So a null or
            // unmatched number serializes an empty name.
            var metaData = new NaitOnlyRegisterData
                                       {
                                           BirthDate = eventData.BirthDate?.ToLocalTime(),
                                           ProductionType = productionType,
                                           NaitLocationNumber = eventData.NaitLocationNumber,
                                           NaitLocationName = "",
            };
            
            if (eventData.NaitLocationNumber is { } fromNaitNumber)
            {
                var fromLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == fromNaitNumber);
                
                if (fromNaitNumber == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    metaData.NaitLocationName = "My NAIT location";
                }
                else if (fromLocation != null)
                {
                    metaData.NaitLocationName = fromLocation.FriendlyName ?? "";
                }
            }
            
            var metaDataString = JsonConvert.SerializeObject(metaData);
            return metaDataString;
        }
        
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            return EventDataRows(eventData, referenceData);
        }
    }
}
