/*
 * Turns removal events in the holding pen into display rows and into stored JSON. Summary,
 * EventDataRows and RecentActivityDataRows read a loosely typed dictionary of event values keyed
 * by field name. They parse RemovalType into RemovalTypeDTO and resolve codes against
 * EventSummaryReferenceData (removal reasons, MindaEnums, NAIT locations) to build label/value
 * rows. SerializeRemovalEventData starts from a typed RemovalEventDTO and resolves the same
 * lookups into a RemovalEventData object, then serialises it with Json.NET. In every method, the
 * removal type decides which other fields are read.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    /// <summary>
    /// Stateless helpers: every method takes the event data and reference data as arguments and
    /// keeps nothing between calls.
    /// </summary>
    public static class RemovalTranslator
    {
        /// <summary>
        /// Returns the removal type's Description() text. Returns an empty string when the key is
        /// absent, its value is null, or its string form does not parse as a RemovalTypeDTO name or
        /// number.
        /// </summary>
        public static string Summary(Dictionary<string, object> eventData)
        {
            if (eventData.TryGetValue("RemovalType", out object removalType) && removalType != null && Enum.TryParse(removalType.ToString(), out RemovalTypeDTO removalTypeEnum))
            {
                return removalTypeEnum.Description();
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds rows in a fixed order: type, reason, death details, buyer, then source and
        /// destination locations. Returns an empty list when RemovalType is absent, null or does
        /// not parse, so no other field is shown in that case. isRecentActivity adds the type row
        /// and hides an incomplete buyer row.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData, bool isRecentActivity = false)
        {
            var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            if (eventData.TryGetValue("RemovalType", out object removalType) && removalType != null && Enum.TryParse(removalType.ToString(), out RemovalTypeDTO removalTypeEnum))
            {
                if (isRecentActivity)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Removal type", removalTypeEnum.Description()));
                }
                if (eventData.TryGetValue("RemovalReasonCode", out object removalReasonData) && removalReasonData != null)
                {
                    // Matches on the string form of the stored code, so a numeric and a text code
                    // with the same digits both match. An unknown code adds no row.
                    var removalReason = referenceData.RemovalReasons.FirstOrDefault(x => x.Code == removalReasonData.ToString());
                    if (removalReason != null)
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Reason", removalReason.DescriptionSentenceCase));
                }
                if (removalTypeEnum == RemovalTypeDTO.Died)
                {
                    if (eventData.TryGetValue("WhetherSlaughtered", out object whetherSlaughtered) && whetherSlaughtered != null)
                    {
                        // Only a stored value whose string form is exactly "1" reads as
                        // slaughtered. Any other value, such as "0" or "True", shows "Not
                        // slaughtered".
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Whether slaughtered", whetherSlaughtered.ToString() == "1" ? "Slaughtered" : "Not slaughtered"));
                    }
                    if (eventData.TryGetValue("DisposalMethod", out object disposalMethodValue) && disposalMethodValue != null)
                    {
                        // Limits the search to AnimalDisposalMethod entries, then compares string
                        // forms, so a stored int 3 matches an entry whose Value is a long 3.
                        var disposalMethod = referenceData.MindaEnums.Where(x => x.Type == MindaEnumType.AnimalDisposalMethod)
                            .ToList().Where(x => x.Value.ToString() == disposalMethodValue.ToString())
                            .FirstOrDefault();
                        if (disposalMethod != null) {
                            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Disposal method", disposalMethod.Description.HumanReadableString()));
                        }
                    }
                }
                if (removalTypeEnum == RemovalTypeDTO.Sold)
                {
                    var buyerLine = "";
                    // Builds the buyer line only when all three parts are present and non-empty.
                    // For example, "P1", "R2" and "H3" give "P1 - R2 / H3". If any part is
                    // missing, buyerLine stays empty.
                    if (eventData.TryGetValue("BuyerParticipantCode", out object buyerParticipantCode) && !string.IsNullOrEmpty(buyerParticipantCode?.ToString()) &&
                        eventData.TryGetValue("BuyerRegionCode", out object buyerRegionCode) && !string.IsNullOrEmpty(buyerRegionCode?.ToString()) &&
                        eventData.TryGetValue("BuyerHerdCode", out object buyerHerdCode) && !string.IsNullOrEmpty(buyerHerdCode?.ToString()))
                    {
                        buyerLine = $"{buyerParticipantCode} - {buyerRegionCode} / {buyerHerdCode}";
                    }
                    // The normal view always shows a Buyer row, even an empty one. Recent activity
                    // shows it only when the buyer line was built.
                    if (!isRecentActivity || !string.IsNullOrEmpty(buyerLine))
                    {
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Buyer", buyerLine));
                    }
                }
                // Destination rows are built only inside this block, so when the source key is
                // absent, neither location row is added.
                if (eventData.TryGetValue("NaitMovementFromNumber", out object naitMovementFromNumber))
                {
                    if (naitMovementFromNumber != null)
                    {
                        // Unboxes directly to long, so the dictionary must hold a boxed long for
                        // this key, not an int or a string.
                        var location = (long)naitMovementFromNumber;
                        var naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == location);

                        // The default-location test runs before the list lookup, so the default
                        // location shows "My NAIT location" even if NaitLocations also holds it
                        // under a friendly name. The number and the label are separated by a
                        // newline.
                        if (location == referenceData.NaitDetails.DefaultNaitLocation)
                        {
                            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", $"{location}{"\n"}My NAIT location"));
                        }
                        else if (naitLocation != null)
                        {
                            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", $"{location}{"\n"}{naitLocation.FriendlyName}"));
                        }
                        else
                        {
                            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", location.ToString()));
                        }
                    }
                    else {
                        // The key is present but null, so an empty-valued row is added.
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", ""));
                    }

                    // Only transfers and sales have a destination.
                    if (removalTypeEnum == RemovalTypeDTO.Transfer || removalTypeEnum == RemovalTypeDTO.Sold)
                    {
                        if (eventData.TryGetValue("NaitMovementToNumber", out object naitMovementToNumber))
                        {
                            if (naitMovementToNumber != null)
                            {
                                var location = (long)naitMovementToNumber;
                                var naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == location);

                                if (location == referenceData.NaitDetails.DefaultNaitLocation)
                                {
                                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", $"{location}{"\n"}My NAIT location"));
                                }
                                else if (naitLocation != null)
                                {
                                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", $"{location}{"\n"}{naitLocation.FriendlyName}"));
                                }
                                else
                                {
                                    // An unknown destination shows the number itself. The
                                    // exception is location number 1, which shows
                                    // MobileAppConstants.AccreditedEntityText.
                                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location",
                                        location ==
                                        1L
                                            ? MobileAppConstants.AccreditedEntityText
                                            : location.ToString()));
                                }
                            }
                        }
                        else
                        {
                            // This row is added when the destination key is absent. A destination
                            // key that is present but null adds no row.
                            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", ""));
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Produces the JSON stored for a removal. It uses the same label rules as EventDataRows
        /// for locations, but keeps numbers and names in separate properties.
        /// </summary>
        public static string SerializeRemovalEventData(RemovalEventDTO eventData, EventSummaryReferenceData referenceData)
        {
            var removalEventData = new RemovalEventData();
            var removalType = eventData.RemovalType;

            // The DTO's removal type is converted through MapRemovalTypeDTO before it is stored.
            // The branches below still test the DTO value in removalType.
            removalEventData.RemovalType = eventData.MapRemovalTypeDTO(eventData.RemovalType);
            removalEventData.ReasonCode = eventData.RemovalReasonCode;
            // Becomes null when no removal reason has this code. Json.NET's default settings write
            // it out as null.
            removalEventData.ReasonDescription = referenceData.RemovalReasons.FirstOrDefault(x => x.Code == eventData.RemovalReasonCode)?.DescriptionSentenceCase;
            if (removalType == (RemovalTypeDTO.Died))
            {
                if (eventData.DisposalMethod != null)
                {
                    // Stores the whole matching enum entry, not just its description. An unmatched
                    // value leaves DisposalMethod unset.
                    var disposalMethod = referenceData.MindaEnums.Where(x => x.Type == MindaEnumType.AnimalDisposalMethod)
                        .ToList().Where(x => x.Value.ToString() == eventData.DisposalMethod.ToString())
                        .FirstOrDefault();
                    if (disposalMethod != null)
                        removalEventData.DisposalMethod = disposalMethod;
                }
                if (eventData.WhetherSlaughtered != null)
                {
                    // WhetherSlaughtered is resolved against DiedType enum entries by string form.
                    // The display path instead compares it with "1".
                    var diedType = referenceData.MindaEnums.Where(x => x.Type == MindaEnumType.DiedType)
                        .ToList().Where(x => x.Value.ToString() == eventData.WhetherSlaughtered.ToString())
                        .FirstOrDefault();
                    if (diedType != null)
                        removalEventData.DiedType = diedType;
                }
            }
            // Buyer codes are copied as they are, only for sales. Other removal types leave them
            // unset.
            if (removalType == (RemovalTypeDTO.Sold))
            {
                //BuyerPIC do not need to be translated
                removalEventData.BuyerHerdCode = eventData.BuyerHerdCode;
                removalEventData.BuyerParticipantCode = eventData.BuyerParticipantCode;
                removalEventData.BuyerRegionCode = eventData.BuyerRegionCode;
            }
            var fromLocation = eventData.NaitMovementFromNumber;
            // Copied even when null, so the JSON records a missing source location number.
            removalEventData.NaitCurrentLocationNumber = fromLocation;

            if (fromLocation != null)
            {
                var location = fromLocation.Value;
                var naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == location);

                // Follows the same precedence as the display rows: default location first, then a
                // named location, then the bare number. The name property holds only the label,
                // because the number is stored separately.
                if (location == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    removalEventData.NaitCurrentLocationName = "My NAIT location";
                }
                else if (naitLocation != null)
                {
                    // A matched location with a null FriendlyName stores an empty string, not
                    // null.
                    removalEventData.NaitCurrentLocationName = naitLocation.FriendlyName ?? "";
                }
                else
                {
                    removalEventData.NaitCurrentLocationName = location.ToString();
                }
            }

            if (removalType == (RemovalTypeDTO.Transfer) || removalType == (RemovalTypeDTO.Sold))
            {
                var toLocation = eventData.NaitMovementToNumber;
                // Set only for transfers and sales. For other types both destination properties
                // stay at their defaults.
                removalEventData.NaitDestinationNumber = toLocation;

                if (toLocation != null)
                {
                    var location = toLocation.Value;
                    var naitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == location);

                    if (location == referenceData.NaitDetails.DefaultNaitLocation)
                    {
                        removalEventData.NaitDestinationName = "My NAIT location";
                    }
                    else if (naitLocation != null)
                    {
                        removalEventData.NaitDestinationName = naitLocation.FriendlyName ?? "";
                    }
                    else
                    {
                        // Uses the same rule as the display rows: an unknown location number 1 is
                        // named with AccreditedEntityText, and any other number is stored as text.
                        removalEventData.NaitDestinationName = location ==
                                                               1L
                            ? MobileAppConstants.AccreditedEntityText
                            : location.ToString();
                    }
                }
            }
            // Serialises with Json.NET default settings, so properties left unset by the branches
            // above still appear with their default values.
            return JsonConvert.SerializeObject(removalEventData);
        }

        /// <summary>
        /// Same rows as EventDataRows, with the recent-activity flag set: it adds the removal type
        /// row and omits an empty buyer row.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData) =>
            EventDataRows(eventData, referenceData, true);
    }
}
