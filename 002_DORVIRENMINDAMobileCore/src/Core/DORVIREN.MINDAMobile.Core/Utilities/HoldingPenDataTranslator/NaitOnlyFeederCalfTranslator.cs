/*
 * Handles NAIT-only feeder calf events. Summary and BirthDate give short strings, EventDataRows
 * gives labelled rows for the detail and recent-activity views, and
 * SerializeNaitOnlyFeederCalfEventData turns the typed DTO into a JSON record. The reading methods
 * take a dictionary keyed by names such as "NaitToLocationNumber", while the writer takes the DTO
 * plus the event time, which it uses as the sale date. Location numbers are labelled from the
 * reference data: the default location becomes "My NAIT location", a listed location shows its
 * friendly name, and destination 1 shows the accredited-entity text. Production type is matched
 * against the ProductionType enum entries by value or by description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class NaitOnlyFeederCalfTranslator
    {
        /// <summary>
        /// Always returns text that starts with "Destination: ". With no readable destination
        /// number, the result is just that prefix.
        /// </summary>
        public static string Summary(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var summary = string.Empty;
            
            if (eventData.TryGetValue("NaitToLocationNumber", out var toNumberString) && toNumberString != null && int.TryParse(toNumberString.ToString(), out var toNumber))
            {
                // Destination 1 is tested before the default location and the list. For example, 1
                // gives "Destination: " plus the accredited-entity text, and 42 matching a listed
                // location gives "Destination: 42 - " plus its friendly name.
                if (toNumber == 1)
                {
                    summary = MobileAppConstants.AccreditedEntityText;
                }
                else
                {
                    var toLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == toNumber);
                    if (toNumber == referenceData.NaitDetails.DefaultNaitLocation)
                    {
                        summary = $"{toNumber} - My NAIT location";
                    }
                    else if (toLocation != null)
                    {
                        summary = $"{toNumber} - {toLocation.FriendlyName}";
                    }
                    else
                    {
                        summary = toNumber.ToString();
                    }
                }
                
            }
            return "Destination: " + summary;
        }
        
        /// <summary>
        /// Parses the stored birth date with the current culture, keeps only its date part without
        /// converting to local time, and formats it with the shared date extension. A missing, null
        /// or unparsable value gives "Unknown".
        /// </summary>
        public static string BirthDate(Dictionary<string, object> eventData)
        {
            if (eventData.TryGetValue("BirthDate", out var birthDateString) && birthDateString != null && DateTime.TryParse(birthDateString.ToString(), out var birthDate))
            {
                return birthDate.Date.GetDateTheWayEliLikesIt();
            }
            return "Unknown";
        }
        
        /// <summary>
        /// Adds rows in the order Production type, Sale date, From NAIT location and Destination
        /// NAIT location. The first three are added on every path, with "" or "Unknown" standing in
        /// for missing data.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            var fromNaitLocation = "From NAIT location";
            var toNaitLocation = "Destination NAIT location";
            if (eventData.TryGetValue("NaitProductionType", out var productionType) && productionType != null)
            {
                // The stored value may be either the enum's numeric value or its description, so
                // both are compared as text. For example, a stored "2" and the matching
                // description text both find the entry whose Value is 2.
                var productionTypeCode = referenceData.MindaEnums.FirstOrDefault(x => x.Type == MindaEnumType.ProductionType && (x.Value.ToString() == productionType.ToString() || x.Description == productionType.ToString()));

                // A value that is present but has no matching entry shows "Unknown", while a
                // missing key shows an empty value. This keeps the two cases apart.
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
            
            // The sale date comes from the event's "Date" entry, cut down to its date part. A
            // missing or unreadable date shows "Unknown".
            if (eventData.TryGetValue("Date", out var recordedDateString) && recordedDateString != null && DateTime.TryParse(recordedDateString.ToString(), out var recordedDate))
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Sale date", recordedDate.Date.GetDateTheWayEliLikesIt()));
            }
            else
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Sale date", "Unknown"));
            }
            
            if (eventData.TryGetValue("NaitFromLocationNumber", out var fromNaitNumber) && fromNaitNumber != null)
            {
                var fromNaitNumberLong = (long)fromNaitNumber;
                var naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == fromNaitNumberLong);
                // The default location is checked before the friendly-name lookup, and the number
                // and the label are joined by a newline.
                if (fromNaitNumberLong == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(fromNaitLocation, $"{fromNaitNumberLong}\nMy NAIT location"));
                }
                else if (naitLocation != null)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(fromNaitLocation, $"{fromNaitNumberLong}\n{naitLocation.FriendlyName}"));
                }
                else
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(fromNaitLocation, $"{fromNaitNumberLong}"));
                }
            }
            else
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(fromNaitLocation, ""));
            }
            
            if (eventData.TryGetValue("NaitToLocationNumber", out var toNaitNumber))
            {
                if (toNaitNumber != null)
                {
                    var toNaitNumberLong = (long)toNaitNumber;
                    var naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == toNaitNumberLong);
                    if (toNaitNumberLong == referenceData.NaitDetails.DefaultNaitLocation)
                    {
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(toNaitLocation, $"{toNaitNumberLong}\nMy NAIT location"));
                    }
                    else if (naitLocation != null)
                    {
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(toNaitLocation, $"{toNaitNumberLong}\n{naitLocation.FriendlyName}"));
                    }
                    else
                    {
                        // For the destination, 1 shows the accredited-entity text only after both
                        // the default location and the list fail to match. This is the reverse of
                        // the order that Summary uses.
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(toNaitLocation, toNaitNumberLong == 1 ? MobileAppConstants.AccreditedEntityText : toNaitNumberLong.ToString()));
                    }
                }
            }
            else
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(toNaitLocation, ""));
            }
            
            return rows;
        }
        

        /// <summary>
        /// Resolves the names from the current reference data and returns the JSON text. The sale
        /// date is the passed event time converted to local time, and the birth date is converted
        /// too when present.
        /// </summary>
        public static string SerializeNaitOnlyFeederCalfEventData(NaitOnlyFeederCalfDTO eventData, EventSummaryReferenceData referenceData, DateTime eventDateTime)
        {
            // Stores the whole matched enum entry. It is null when the DTO's production type
            // matches neither a value nor a description.
            var productionType = referenceData.MindaEnums.FirstOrDefault(x => x.Type == MindaEnumType.ProductionType && (x.Value.ToString() == eventData.NaitProductionType || x.Description == eventData.NaitProductionType));

            // Both location names start as "" and stay that way unless a rule below sets them. So
            // a null number or an unmatched location serializes an empty name.
            var naitMovementData = new NaitOnlyFeederCalfData()
                                   {
                                       SaleDate = eventDateTime.ToLocalTime(),
                                       BirthDate = eventData.BirthDate?.ToLocalTime(),
                                       ProductionType = productionType,
                                       NaitLocationNumber = eventData.NaitFromLocationNumber,
                                       NaitLocationName = "",
                                       NaitDestinationLocationNumber = eventData.NaitToLocationNumber,
                                       NaitDestinationLocationName = ""
            };
            
            // The pattern binds the unwrapped number only when it is not null, so a null number
            // skips naming entirely.
            if (eventData.NaitFromLocationNumber is { } fromNaitNumber)
            {
                var fromLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == fromNaitNumber);
                
                if (fromNaitNumber == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    naitMovementData.NaitLocationName = "My NAIT location";
                }
                else if (fromLocation != null)
                {
                    naitMovementData.NaitLocationName = fromLocation.FriendlyName ?? "";
                }
            }

            if (eventData.NaitToLocationNumber is { } toNaitNumber)
            {
                var toLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == toNaitNumber);
                
                if (toNaitNumber == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    naitMovementData.NaitDestinationLocationName = "My NAIT location";
                }
                else if (toLocation != null)
                {
                    naitMovementData.NaitDestinationLocationName = toLocation.FriendlyName ?? "";
                }
                else if (toNaitNumber == 1)
                {
                    naitMovementData.NaitDestinationLocationName = MobileAppConstants.AccreditedEntityText;
                }
            }
            
            
            var metaData = JsonConvert.SerializeObject(naitMovementData);
            return metaData;
        }
        
        /// <summary>
        /// Recent activity shows exactly the same rows as the event details.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            return EventDataRows(eventData, referenceData);
        }
    }
}
