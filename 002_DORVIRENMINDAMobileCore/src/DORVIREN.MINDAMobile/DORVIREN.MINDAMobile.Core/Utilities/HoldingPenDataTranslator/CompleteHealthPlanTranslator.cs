/*
 * Turns a completed health plan event, identified by the HealthRecordId entry of an event data
 * dictionary, into display text for a holding pen view: a one-line summary, a short list of
 * labeled rows, and a fuller recent-activity list. Each public method parses that id to a Guid and
 * looks first in the reference health records, then among the pending holding pen events. The
 * recent-activity method also falls back to the data context's recent activity store. Records from
 * the reference set are read through their typed Data. Events found elsewhere carry their payload
 * as JSON in EventData, which is deserialized to HealthPlanEventDTO and formatted by the private
 * row builder. The methods share no state and read only their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain;
using System.Text;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class CompleteHealthPlanTranslator
    {
        /// <summary>
        /// Gets a summary of the health plan event
        /// </summary>
        /// <param name="eventData">The event data dictionary containing HealthRecordId</param>
        /// <param name="referenceData">The reference data containing health records</param>
        /// <returns>A formatted string containing the health plan summary</returns>
        public static string Summary(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            // A missing key or a null value skips every lookup and yields an empty string;
            // Guid.Parse throws FormatException if the stored value's text is not a Guid.
            if (eventData.TryGetValue("HealthRecordId", out var healthRecordIdObj) && healthRecordIdObj != null)
            {
                Guid healthRecordId = Guid.Parse(healthRecordIdObj.ToString());

                // Reference health records take priority over a holding pen event with the same
                // id.
                if (referenceData.ReferenceHealthRecords.ContainsKey(healthRecordId))
                {
                    var healthRecord = referenceData.ReferenceHealthRecords[healthRecordId];
                    // Get condition description if available
                    if (!string.IsNullOrEmpty(healthRecord.Data.Condition?.Code))
                    {
                        // The test is on the condition's Code, but the text returned is its
                        // Description, taken from the record itself rather than from the diagnosis
                        // type list.
                        return healthRecord.Data.Condition.Description;
                    }
                    // A found record whose condition is absent or has an empty code reports "No
                    // diagnosis" rather than falling through to the holding pen search.
                    return "No diagnosis";
                }
                else
                {
                    // Try to find it in the HoldingPenEvents collection
                    var eventModel = referenceData.HoldingPenEvents.FirstOrDefault(x => x.Id == healthRecordId);
                    if (eventModel != null)
                    {
                        // An id that matches a pending holding pen event hands the summary to
                        // HoldingPenEventHelper, which formats it as it would any other event.
                        return HoldingPenEventHelper.GetEventSummary(eventModel, referenceData);
                    }
                }
            }
            // Reached when the key is missing or null, or when the id is in neither collection;
            // callers get an empty string, not null.
            return string.Empty;
        }

        /// <summary>
        /// Gets the event data rows for a complete health plan event
        /// </summary>
        /// <param name="eventData">The event data dictionary containing HealthRecordId</param>
        /// <param name="referenceData">The reference data containing health records</param>
        /// <returns>A list of data rows</returns>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData,
                                                                      EventSummaryReferenceData referenceData)
        {
            // Starts empty, so an unknown id returns an empty list rather than null.
            var dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            if (eventData.TryGetValue("HealthRecordId", out var healthRecordIdObj) && healthRecordIdObj != null)
            {
                Guid healthRecordId = Guid.Parse(healthRecordIdObj.ToString());

                // A reference record yields only a single Condition row here; treatment and
                // withholding details are built by RecentActivityDataRows.
                if (referenceData.ReferenceHealthRecords.ContainsKey(healthRecordId))
                {
                    var healthRecord = referenceData.ReferenceHealthRecords[healthRecordId];

                    string completedConditionCode = null;
                    if (healthRecord.Data.ConditionCode != null)
                    {
                        completedConditionCode = healthRecord.Data.ConditionCode;
                    }

                    // A null code, an empty code and a code with no matching DiagnosisTypes entry
                    // all produce the same "No diagnosis" row, so this branch always adds exactly
                    // one Condition row.
                    if (!string.IsNullOrEmpty(completedConditionCode))
                    {
                        // Find condition by code
                        var condition = referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == completedConditionCode);
                        // The first DiagnosisTypes entry with a matching Code supplies the
                        // description, so with duplicate codes the earliest entry wins.
                        if (condition != null)
                        {
                            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Condition", condition.Description));
                        }
                        else
                        {
                            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Condition", "No diagnosis"));
                        }
                    }
                    else
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Condition", "No diagnosis"));
                    }
                }
                else
                {
                    var eventModel = referenceData.HoldingPenEvents.FirstOrDefault(x => x.Id == healthRecordId);
                    if (eventModel != null)
                    {
                        // The helper's full row list for the event is filtered down to these three
                        // labels by exact text match, so a row whose label differs even in case is
                        // dropped, and no Condition row is added on this path.
                        var giveDoseAddDoseRowLabels = new List<string>() { "Treatment", "Dosage", "Return to vat date" };
                        return HoldingPenEventHelper.GetEventDataRows(eventModel, referenceData)
                            .Where(x => giveDoseAddDoseRowLabels.Contains(x.Label)).ToList();
                    }
                }
            }

            return dataRows;
        }

        /// <summary>
        /// Formats a deserialized HealthPlanEventDTO into recent-activity rows in a fixed order.
        /// Diagnosis comes first, then either Treatment with Dosage and an optional Return to vat
        /// date or a single "No treatment" row, then the optional Milk withholding and Meat
        /// withholding rows. It serves events that are not in the reference record set. The
        /// treatment name therefore comes from the data context's treatment types by product code
        /// rather than from a loaded product.
        /// </summary>
        private static List<HoldingPenEventHelper.HoldingPenEventDataRow> BuildRecentActivityRows(HealthPlanEventDTO deserializedHealthReferenceData, 
                                                                      EventSummaryReferenceData referenceData, 
                                                                      DataContext dataContext)
        {
            var Activities = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            // Add condition/diagnosis
            string completedConditionCode = null;
            if (deserializedHealthReferenceData.ConditionCode != null)
            {
                completedConditionCode = deserializedHealthReferenceData.ConditionCode;
            }

            if (!string.IsNullOrEmpty(completedConditionCode))
            {
                // Find condition by code
                var condition = referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == completedConditionCode);
                if (condition != null)
                {
                    Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", condition.Description));
                }
                else
                {
                    Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", "No diagnosis"));
                }
            }
            else
            {
                Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", "No diagnosis"));
            }

            // Add treatment data
            if (deserializedHealthReferenceData.Treatment != null)
            {
                // The treatment's description is looked up by its ProductCode in the data
                // context's treatment types.
                string treatmentDescription = dataContext.TreatmentTypes.GetDescription(deserializedHealthReferenceData.Treatment.ProductCode);
                Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", treatmentDescription));

                // Add dosage information
                int treatmentCount = deserializedHealthReferenceData.Treatment.Summary?.AppliedDoseCount ?? deserializedHealthReferenceData.Treatment.PlannedDoses.Count;
                // The dose count before this line prefers the applied dose count from the
                // treatment summary and falls back to the number of planned doses when the summary
                // or that count is null.
                var unitOfMeasure = "Unknown unit";
                if (deserializedHealthReferenceData.Treatment.Dose.DoseUnitOfMeasure != null)
                {
                    // The stored unit is converted to an int and mapped to the name of the
                    // matching ReferenceDoseUnitOfMeasureDTO member, then lowercased; with no unit
                    // stored the text stays "Unknown unit".
                    unitOfMeasure = Enum.GetName(typeof(ReferenceDoseUnitOfMeasureDTO), Convert.ToInt32(deserializedHealthReferenceData.Treatment.Dose.DoseUnitOfMeasure))
                               .ToLower();
                }

                StringBuilder dosageStringBuilder = new StringBuilder();
                // Only a count above one pluralises the unit by appending "s"; zero and one use
                // the singular. For example, a count of 3 with AmountPerDose 5 gives "3 x 5 " plus
                // the unit name and "s", while a count of 1 gives "1 x 5 " plus the unit name.
                dosageStringBuilder.AppendFormat("{0} x {1}", 
                    treatmentCount,
                    treatmentCount > 1 ? $"{deserializedHealthReferenceData.Treatment.Dose.AmountPerDose} {unitOfMeasure}s" : $"{deserializedHealthReferenceData.Treatment.Dose.AmountPerDose} {unitOfMeasure}".ToLower());

                Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Dosage", dosageStringBuilder.ToString()));

                // Add return to vat date if available
                if (deserializedHealthReferenceData.ReturnToVatDate.HasValue)
                {
                    // The return-to-vat row is added only inside the treatment branch, so an event
                    // with a date but no treatment shows no date row.
                    Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Return to vat date",
                        deserializedHealthReferenceData.ReturnToVatDate.Value.GetDateTheWayEliLikesIt(true)));
                }
            }
            else
            {
                Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", "No treatment"));
            }

            // Add withholding periods if available
            if (deserializedHealthReferenceData.VetRecommendedMilkWithhold != null)
            {
                string milkWithholding = string.Empty;
                // Unlike on the reference-record path, the DTO holds the milk withhold unit as
                // JSON text, so it is deserialized to TreatmentDurationUnitDTO and its string form
                // is lowercased.
                var unitOfDurationValueDTO = JsonConvert.DeserializeObject<TreatmentDurationUnitDTO>(deserializedHealthReferenceData.VetRecommendedMilkWithhold.UnitOfDuration);

                // A duration of exactly 1 uses the singular unit; every other value, including 0,
                // appends "s", so a duration of 2 reads "2 " plus the unit plus "s".
                if (deserializedHealthReferenceData.VetRecommendedMilkWithhold.Duration == 1)
                {
                    milkWithholding = $"{deserializedHealthReferenceData.VetRecommendedMilkWithhold.Duration} {unitOfDurationValueDTO.ToString().ToLower()}";
                }
                else
                {
                    milkWithholding = $"{deserializedHealthReferenceData.VetRecommendedMilkWithhold.Duration} {unitOfDurationValueDTO.ToString().ToLower()}s";
                }

                Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Milk withholding", milkWithholding));
            }

            if (deserializedHealthReferenceData.VetRecommendedMeatWithholdDays.HasValue)
            {
                // The day count is converted to int only for the singular test; the displayed
                // number is the original value, so 1 reads "1 day" and 14 reads "14 days".
                int meatWithholding = Convert.ToInt32(deserializedHealthReferenceData.VetRecommendedMeatWithholdDays);
                string withholdingDays = string.Empty;
                if (meatWithholding == 1)
                {
                    withholdingDays = $"{deserializedHealthReferenceData.VetRecommendedMeatWithholdDays} day";
                }
                else
                {
                    withholdingDays = $"{deserializedHealthReferenceData.VetRecommendedMeatWithholdDays} days";

                }
                Activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Meat withholding", withholdingDays));
            }

            return Activities;
        }

        /// <summary>
        /// Gets the recent activity data rows for a complete health plan event
        /// </summary>
        /// <param name="eventData">The event data dictionary containing HealthRecordId</param>
        /// <param name="referenceData">The reference data containing health records</param>
        /// <param name="dataContext">The data context for repositories</param>
        /// <returns>A list of data rows</returns>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData,
                                                                             EventSummaryReferenceData referenceData,
                                                                             DataContext dataContext)
        {
            // Stays empty when the id is missing or null, or when none of the three sources holds
            // it.
            var activities = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            if (eventData.TryGetValue("HealthRecordId", out var healthRecordIdObj) && healthRecordIdObj != null)
            {
                Guid healthRecordId = Guid.Parse(healthRecordIdObj.ToString());

                // Lookup order matters: reference records are checked first, then pending holding
                // pen events, then the recent activity store, and the first source that holds the
                // id supplies all rows.
                if (referenceData.ReferenceHealthRecords.ContainsKey(healthRecordId))
                {
                    // Reference records are already typed, so rows are built here directly rather
                    // than through BuildRecentActivityRows, but with the same labels in the same
                    // order.
                    var healthRecord = referenceData.ReferenceHealthRecords[healthRecordId];

                    // Add condition/diagnosis
                    string completedConditionCode = null;
                    if (healthRecord.Data.ConditionCode != null)
                    {
                        completedConditionCode = healthRecord.Data.ConditionCode;
                    }

                    if (!string.IsNullOrEmpty(completedConditionCode))
                    {
                        // Find condition by code
                        var condition = referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == completedConditionCode);
                        if (condition != null)
                        {
                            activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", condition.Description));
                        }
                        else
                        {
                            activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", "No diagnosis"));
                        }
                    }
                    else
                    {
                        activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", "No diagnosis"));
                    }

                    // Add treatment data
                    if (healthRecord.Data.Treatment != null)
                    {
                        // The treatment name comes from the loaded Product's Description, not from
                        // a lookup by product code.
                        activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", healthRecord.Data.Treatment.Product.Description));

                        // Add dosage information
                        var treatmentCount = healthRecord.Data.Treatment.Summary?.AppliedDoseCount ?? healthRecord.Data.Treatment.PlannedDoses.Count;
                        var unitOfMeasure = "Unknown unit";
                        // Here the unit is a nullable value passed straight to Enum.GetName,
                        // without the int conversion used on the DTO path.
                        if (healthRecord.Data.Treatment.DoseUnitOfMeasure.HasValue)
                        {
                            unitOfMeasure = Enum.GetName(typeof(ReferenceDoseUnitOfMeasureDTO), healthRecord.Data.Treatment.DoseUnitOfMeasure.Value)
                                      .ToLower();
                        }

                        StringBuilder dosageStringBuilder = new StringBuilder();
                        // Dosage text follows the same rule as on the DTO path: DoseAmount and the
                        // unit, with "s" added only when the count exceeds one.
                        dosageStringBuilder.AppendFormat("{0} x {1}",
                            treatmentCount,
                            treatmentCount > 1 ? $"{healthRecord.Data.Treatment.DoseAmount} {unitOfMeasure}s" : $"{healthRecord.Data.Treatment.DoseAmount} {unitOfMeasure}".ToLower());

                        activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Dosage", dosageStringBuilder.ToString()));

                        // Add return to vat date if available
                        if (healthRecord.Data.ReturnToVatDate.HasValue)
                        {
                            // The return-to-vat value is an offset date here, so its DateTime part
                            // is taken before formatting with the same extension used for DTO
                            // events.
                            activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Return to vat date",
                                        healthRecord.Data.ReturnToVatDate.Value.DateTime.GetDateTheWayEliLikesIt(true)));
                        }
                    }
                    else
                    {
                        activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", "No treatment"));
                    }

                    // Add withholding periods if available
                    if (healthRecord.Data.VetRecommendedMilkWithholdDuration is not null)
                    {
                        string milkWithholding = string.Empty;
                        // The milk withhold unit is already a string on the record, so it is
                        // lowercased directly without any JSON parsing.
                        var unitOfDurationValueDTO = healthRecord.Data.VetRecommendedMilkWithholdUnitOfDurationValue;
                        if (healthRecord.Data.VetRecommendedMilkWithholdDuration == 1)
                        {
                            milkWithholding = $"{healthRecord.Data.VetRecommendedMilkWithholdDuration} {unitOfDurationValueDTO.ToLower()}";
                        }
                        else
                        {
                            milkWithholding = $"{healthRecord.Data.VetRecommendedMilkWithholdDuration} {unitOfDurationValueDTO.ToLower()}s";
                        }

                        activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Milk withholding", milkWithholding));
                    }

                    // Meat withholding keeps the DTO path's rule: a value of exactly 1 reads
                    // "day", anything else "days".
                    if (healthRecord.Data.VetRecommendedMeatWithholdDays is not null)
                    {
                        int meatWithholding = Convert.ToInt32(healthRecord.Data.VetRecommendedMeatWithholdDays);
                        string withholdingDays = string.Empty;
                        if (meatWithholding == 1)
                        {
                            withholdingDays = $"{healthRecord.Data.VetRecommendedMeatWithholdDays} day";
                        }
                        else
                        {
                            withholdingDays = $"{healthRecord.Data.VetRecommendedMeatWithholdDays} days";

                        }
                        activities.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Meat withholding", withholdingDays));
                    }
                }
                else
                {
                    // Try to find it in the HoldingPenEvents collection
                    var eventModel = referenceData.HoldingPenEvents.FirstOrDefault(x => x.Id == healthRecordId);

                    if (eventModel != null)
                    {
                        // Holding pen events keep their payload as JSON in EventData; it is
                        // deserialized to HealthPlanEventDTO, and the empty list is replaced by
                        // the builder's output.
                        var holdingPenEventDataRow = JsonConvert.DeserializeObject<HealthPlanEventDTO>(eventModel.EventData);
                        activities = BuildRecentActivityRows(holdingPenEventDataRow, referenceData, dataContext);
                    }
                    else
                    {
                        // As a last resort the recent activity store is queried with a one-element
                        // id list, and only its first result is used.
                        var concurrentEventModel = dataContext.RecentActivity.GetEventData(new List<Guid>() { healthRecordId }).FirstOrDefault();
                        if (concurrentEventModel != null)
                        {
                            var holdingPenEventDataRow = JsonConvert.DeserializeObject<HealthPlanEventDTO>(concurrentEventModel.EventData);
                            activities = BuildRecentActivityRows(holdingPenEventDataRow, referenceData, dataContext);
                        }
                    }
                }
            }

            return activities;
        }
    }
}
