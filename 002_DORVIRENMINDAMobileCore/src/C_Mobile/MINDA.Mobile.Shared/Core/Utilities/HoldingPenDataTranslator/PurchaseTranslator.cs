/*
 * Turns purchase events held in the holding pen into display text. Summary and EventDataRows
 * choose the animal identifier the same way. When a non-null "TransferCertificate" is present, the
 * management number is used as the tag; otherwise the EId is used. EventDataRows then adds the
 * transfer certificate and the source and destination NAIT locations, resolving each location
 * number against the NAIT details in the reference data. RecentActivityDataRows calls
 * EventDataRows with its recent-event flag set, and that flag only suppresses the empty Tag
 * placeholder.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class PurchaseTranslator
    {
        /// <summary>
        /// Returns the management number for certificate purchases and the EId otherwise. A missing
        /// or null value gives an empty string.
        /// </summary>
        public static string Summary(Dictionary<string, object> eventData)
        {
            if (eventData.TryGetValue("TransferCertificate", out object? transferCertificate) && transferCertificate != null)
            {
                eventData.TryGetValue("ManagementNumber", out object? managementNumber);
                return managementNumber?.ToString() ?? string.Empty;
            }
            else
            {
                eventData.TryGetValue("EId", out object? eId);
                return eId?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Rows come out in a fixed order: identifier, transfer certificate, from location,
        /// destination location. isRecenteEvent only controls whether an empty Tag row appears when
        /// a certificate has no management number. A missing EId never produces a row.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData, bool isRecenteEvent = false)
        {
            var returnData = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            // Add tag or EID
            if (eventData.TryGetValue("TransferCertificate", out object? transferCertificate) && transferCertificate != null)
            {
                if (eventData.TryGetValue("ManagementNumber", out object? managementNumber) && managementNumber != null)
                {
                    returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Tag",
                        managementNumber.ToString()));
                }
                else
                {
                    if (!isRecenteEvent)
                    {
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Tag", ""));
                    }
                }
            }
            else
            {
                if (eventData.TryGetValue("EId", out object? eId) && eId != null)
                {
                    returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("EID", eId.ToString()));
                }
            }

            // The transfer certificate row is always added, and its value is empty when the key is
            // missing or null.
            returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Transfer certificate", transferCertificate?.ToString() ?? ""));


            // A missing FromNAIT key yields an empty row, whereas a key present with a null value
            // yields no row at all.
            if (eventData.TryGetValue("FromNAIT", out object? fromNAIT))
            {
                if (fromNAIT != null)
                {
                    // The boxed value is unboxed as long, so the dictionary must hold a long here.
                    // An int or a string would throw InvalidCastException.
                    var nLocation = (long)fromNAIT;
                    var nLocationName = referenceData.NaitDetails.NaitLocations
                        .FirstOrDefault(x => x.NaitLocationNumber == nLocation);
                    // The default-location check runs before the name lookup, so the user's own
                    // location always shows "My NAIT location" even if it also appears in
                    // NaitLocations. For example, 123 matching the default gives "123\nMy NAIT
                    // location".
                    if (nLocation == referenceData.NaitDetails.DefaultNaitLocation)
                    {
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(
                            "From NAIT location",
                            $"{nLocation}" +
                            "\nMy NAIT location"));
                    }
                    else if (nLocationName != null)
                    {
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(
                            "From NAIT location",
                            $"{nLocation}" +
                            $"\n{nLocationName.FriendlyName}"));
                    }
                    else
                    {
                        // An unknown number is shown on its own, except 1, which is replaced by
                        // the accredited-entity text constant.
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(
                            "From NAIT location", nLocation == 1 ? MobileAppConstants.AccreditedEntityText : nLocation.ToString()));
                    }
                }
            }
            else
            {
                returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", ""));
            }

            // The destination is resolved exactly like the source above, with the same missing-key
            // versus null-value difference, under its own label.
            if (eventData.TryGetValue("ToNAIT", out object? toNAIT))
            {
                if (toNAIT != null)
                {
                    var nLocation = (long)toNAIT;
                    var nLocationName = referenceData.NaitDetails.NaitLocations
                        .FirstOrDefault(x => x.NaitLocationNumber == nLocation);
                    if (nLocation == referenceData.NaitDetails.DefaultNaitLocation)
                    {
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(
                            "Destination NAIT location",
                            $"{nLocation}" +
                            "\nMy NAIT location"));
                    }
                    else if (nLocationName != null)
                    {
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(
                            "Destination NAIT location",
                            $"{nLocation}" +
                            $"\n{nLocationName.FriendlyName}"));
                    }
                    else
                    {
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow(
                            "Destination NAIT location", nLocation == 1 ? MobileAppConstants.AccreditedEntityText : nLocation.ToString()));
                    }
                }
            }
            else
            {
                returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", ""));
            }

            return returnData;
        }

        /// <summary>
        /// Returns the same rows as EventDataRows, except that a certificate purchase without a
        /// management number omits the empty Tag row.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            return EventDataRows(eventData, referenceData, true);
        }

    }
}
