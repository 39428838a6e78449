/*
 * Turns DIY mating event data into display text, label/value rows and JSON for the holding pen
 * screens. Summary and the two row builders read the same loosely typed dictionary keys (BullCode,
 * SupplementaryAnimalName, Product, SemenBatchNumber), while SerializeDIYMatingEventData works
 * from a DIYMatingEventDTO instead. Product values are parsed from their string form into
 * EpsDiyMatingProduct and mapped through ProductExtensions.MapEpsProductToProduct before their
 * description is shown. The class holds no state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.WebService.DTO;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class DIYMatingTranslator
    {
        /// <summary>
        /// Gets a summary of the DIY mating event
        /// </summary>
        /// <param name="eventData">The event data dictionary containing BullCode and SupplementaryAnimalName</param>
        /// <returns>A formatted string containing the mating details</returns>
        public static string Summary(Dictionary<string, object> eventData)
        {
            // Without a BullCode an empty string is returned, even when SupplementaryAnimalName is
            // present.
            if (eventData.TryGetValue("BullCode", out var bullCode))
            {
                bool hasSupplementaryAnimal = eventData.TryGetValue("SupplementaryAnimalName", out var supplementaryAnimalName);

                // Example: BullCode "HFR123" with SupplementaryAnimalName "Star" gives "Bull:
                // HFR123 Star"; without the name it gives "Bull: HFR123". A BullCode key holding
                // null still passes TryGetValue and gives "Bull: ".
                return $"Bull: {bullCode}{(hasSupplementaryAnimal ? " " + supplementaryAnimalName : string.Empty)}";
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the event data rows for a DIY Mating event.
        /// </summary>
        /// <returns>A list of data rows.</returns>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            // The Batch row is always added here. The Product row is added unless the mapping
            // returns null, so the detail view keeps a steady layout even when values are missing.
            var dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            // Enum.TryParse accepts a member name or a numeric string; a missing, null or
            // unparseable product falls through to an empty Product row.
            if (eventData.TryGetValue("Product", out var product) && product != null
                && Enum.TryParse(product.ToString(), out EpsDiyMatingProduct epsDiyMatingProduct))
            {
                // If the mapping throws, the row reads "Unknown"; if it returns null, no Product
                // row is added at all.
                try
                {
                    var mappedProduct = ProductExtensions.MapEpsProductToProduct(epsDiyMatingProduct);
                    if (mappedProduct != null)
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Product", mappedProduct.Value.Description()));
                    }
                }
                catch
                {
                    dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Product", "Unknown"));
                }
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Product", ""));
            }

            if (eventData.TryGetValue("BullCode", out var bullCode))
            {
                bool hasSupplementaryAnimal = eventData.TryGetValue("SupplementaryAnimalName", out var supplementaryAnimalName);

                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Bull", $"{bullCode}" + (hasSupplementaryAnimal ? $" {supplementaryAnimalName}" : string.Empty)));
            }

            // A missing or null batch still yields a Batch row with an empty value, unlike
            // RecentActivityDataRows, which leaves the row out.
            if (eventData.TryGetValue("SemenBatchNumber", out var semenBatchNumber) && semenBatchNumber != null)
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Batch", semenBatchNumber.ToString()));
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Batch", ""));
            }

            return dataRows;
        }

        public static string SerializeDIYMatingEventData(DIYMatingEventDTO eventData, EventSummaryReferenceData referenceData)
        {
            MatingEventData matingEventData = new MatingEventData();

            // Enum.Parse throws when MatingChargeType's string form is not an EpsDiyMatingProduct
            // member, and nothing here catches it or a failing mapping, so the exception reaches
            // the caller.
            EpsDiyMatingProduct epsDiyMatingProduct =
                (EpsDiyMatingProduct)Enum.Parse(typeof(EpsDiyMatingProduct), eventData.MatingChargeType.ToString());

            matingEventData.Product = ProductExtensions.MapEpsProductToProduct(epsDiyMatingProduct);
            matingEventData.BullCode = eventData.BullCode;
            matingEventData.SemenBatchCode = eventData.SemenBatchNumber;

            // The JSON carries the batch as SemenBatchCode, while the dictionary readers above
            // look for SemenBatchNumber.
            return JsonConvert.SerializeObject(matingEventData);
        }

        /// <summary>
        /// Gets the recent activity data rows for a DIY Mating event.
        /// </summary>
        /// <returns>A list of data rows.</returns>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            // Builds the shorter list for recent activity: rows whose value is missing are left
            // out instead of being shown empty.
            var dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            if (eventData.TryGetValue("Product", out var product) && product != null)
            {
                if (Enum.TryParse(product.ToString(), out EpsDiyMatingProduct epsDiyMatingProduct))
                {
                    try
                    {
                        var mappedProduct = ProductExtensions.MapEpsProductToProduct(epsDiyMatingProduct);
                        if (mappedProduct != null)
                        {
                            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Product", mappedProduct.Value.Description()));
                        }
                    }
                    catch
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Product", "Unknown"));
                    }
                }
            }

            if (eventData.TryGetValue("BullCode", out var bullCode))
            {
                bool hasSupplementaryAnimal = eventData.TryGetValue("SupplementaryAnimalName", out var supplementaryAnimalName);

                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Bull", $"{bullCode}" + (hasSupplementaryAnimal ? $" {supplementaryAnimalName}" : string.Empty)));
            }

            // An empty-string batch is skipped as well as a missing or null one, so no blank Batch
            // row appears.
            if (eventData.TryGetValue("SemenBatchNumber", out var semenBatchNumber) && semenBatchNumber != null && semenBatchNumber.ToString() != string.Empty)
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Batch", semenBatchNumber.ToString()));
            }

            return dataRows;
        }
    }
}
