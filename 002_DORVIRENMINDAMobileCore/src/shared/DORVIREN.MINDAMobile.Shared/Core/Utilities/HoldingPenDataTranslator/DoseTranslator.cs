/*
 * Turns a dose event's data dictionary into display text for holding pen and recent activity
 * views. Each public method reads the "HealthRecordId" entry and resolves it in order: first
 * against the reference health records, then against the held holding pen events. Recent activity
 * also falls back to the stored recent activity events. Reference records are read field by field,
 * while holding pen and recent activity events carry JSON that is turned into a
 * HealthPlanEventDTO. BuildRecentActivityRows then formats that DTO with the same labels, so both
 * sources produce matching rows.
 */
using Newtonsoft.Json;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    /// <summary>
    /// Stateless helpers; every input comes from the caller's dictionary, the
    /// EventSummaryReferenceData lookups and, for recent activity, the DataContext.
    /// </summary>
    public static class DoseTranslator
    {
        /// <summary>
        /// Returns a one-line summary: the treatment product description for a known reference
        /// record, "Unknown" when that record has no treatment, the shared helper's summary for a
        /// matching holding pen event, or an empty string when the id is missing or matches
        /// nothing.
        /// </summary>
        public static string Summary(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            // A missing key leaves obj null, which falls straight through to the empty-string
            // result.
            eventData.TryGetValue("HealthRecordId", out object obj);

            if (obj != null)
            {
                // The stored value is read through ToString, so it may be a Guid or GUID text;
                // Guid.Parse throws FormatException on anything else.
                Guid guid = Guid.Parse(obj.ToString());
                if (referenceData.ReferenceHealthRecords.ContainsKey(guid))
                {
                    ReferenceHealthRecord healthRecord = referenceData.ReferenceHealthRecords[guid];
                    if (healthRecord.Data.Treatment != null)
                        return healthRecord.Data.Treatment.Product.Description;
                    else
                        return "Unknown";
                }
                else
                {
                    // Only ids that are not reference records reach this lookup, so a reference
                    // record always wins over a holding pen event with the same id.
                    HoldingPenEventModel holdingPenEventModel = referenceData.HoldingPenEvents.FirstOrDefault(x => x.Id == guid);
                    if (holdingPenEventModel != null)
                        return HoldingPenEventHelper.GetEventSummary(holdingPenEventModel, referenceData);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the "Treatment" and "Dosage" rows for a dose event, or an empty list when the id
        /// is absent or not found.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            List<HoldingPenEventHelper.HoldingPenEventDataRow> dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            eventData.TryGetValue("HealthRecordId", out object healthRecordId);

            if (healthRecordId != null)
            {
                Guid guid = Guid.Parse(healthRecordId.ToString());
                if (referenceData.ReferenceHealthRecords.ContainsKey(guid))
                {
                    ReferenceHealthRecord healthRecord = referenceData.ReferenceHealthRecords[guid];
                    // Without a treatment only a single "No treatment" row is produced, with no
                    // Dosage row.
                    if (healthRecord.Data.Treatment != null)
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", healthRecord.Data.Treatment.Product.Description));
                        // Applied doses take priority; the planned dose count is used only when
                        // Summary is null.
                        int doseCount = healthRecord.Data.Treatment.Summary?.AppliedDoseCount ?? healthRecord.Data.Treatment.PlannedDoses.Count;
                        string unitOfMeasure = "Unknown unit";
                        // When the unit is null the row says "Unknown unit"; otherwise the enum
                        // member name is lower-cased.
                        if (healthRecord.Data.Treatment.DoseUnitOfMeasure != null)
                            unitOfMeasure = Enum.GetName(typeof(ReferenceDoseUnitOfMeasureDTO), healthRecord.Data.Treatment.DoseUnitOfMeasure.Value).ToLower();

                        var dosageString = new StringBuilder();
                        // With 3 doses of amount 2 and unit text u this gives "3 x 2 us"; with 1
                        // or 0 doses there is no plural s, for example "1 x 2 u" and "0 x 2 u".
                        dosageString.AppendFormat("{0} x {1}", doseCount, doseCount > 1 ? $"{healthRecord.Data.Treatment.DoseAmount} {unitOfMeasure}s" : $"{healthRecord.Data.Treatment.DoseAmount} {unitOfMeasure}".ToLower());
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Dosage", dosageString.ToString()));
                    }
                    else
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", "No treatment"));
                    }
                }
                else
                {
                    HoldingPenEventModel holdingPenEventModel = referenceData.HoldingPenEvents.FirstOrDefault(x => x.Id == guid);
                    if (holdingPenEventModel != null)
                    {
                        // The helper returns every row for the event, and this filter keeps only
                        // the two rows this method also builds for reference records, in the
                        // helper's order.
                        List<string> giveDoseAddDoseRowLabels = new List<string>() { "Treatment", "Dosage" };
                        // Returns the filtered list directly, so the local dataRows list is not
                        // used on this path.
                        return HoldingPenEventHelper.GetEventDataRows(holdingPenEventModel, referenceData)
                            .Where(x => giveDoseAddDoseRowLabels.Contains(x.Label)).ToList();
                    }
                }
            }

            return dataRows;
        }

        /// <summary>
        /// Formats a deserialized health plan event into rows in a fixed order: Diagnosis,
        /// Treatment, Dosage, optional return-to-vat date, optional milk withholding and optional
        /// meat withholding.
        /// </summary>
        private static List<HoldingPenEventHelper.HoldingPenEventDataRow> BuildRecentActivityRows(HealthPlanEventDTO deserializedHealthReferenceData, EventSummaryReferenceData referenceData, DataContext dataContext)
        {
            List<HoldingPenEventHelper.HoldingPenEventDataRow> dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            string completedConditionCode = null;
                
            // Copies ConditionCode only when it is set, so completedConditionCode stays null
            // otherwise.
            if (deserializedHealthReferenceData.ConditionCode != null)
                completedConditionCode = deserializedHealthReferenceData.ConditionCode;

            // A code is shown only when it matches a known diagnosis type; an empty, null or
            // unmatched code becomes "No diagnosis".
            if (!string.IsNullOrEmpty(completedConditionCode) && referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == completedConditionCode) != null)
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == completedConditionCode).Description));
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", "No diagnosis"));
            }

            if (deserializedHealthReferenceData.Treatment != null)
            {
                // Unlike the reference path, the treatment name comes from the product code
                // through the DataContext treatment types rather than a product description on the
                // record.
                var treatment = dataContext.TreatmentTypes.GetDescription(deserializedHealthReferenceData.Treatment.ProductCode);
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", treatment));

                // Uses the same applied-then-planned dose count rule as the reference record path.
                int doseCount = deserializedHealthReferenceData.Treatment.Summary?.AppliedDoseCount ?? deserializedHealthReferenceData.Treatment.PlannedDoses.Count;

                string unitOfMeasure = "Unknown unit";
                if (deserializedHealthReferenceData.Treatment.Dose.DoseUnitOfMeasure != null)
                    unitOfMeasure = Enum.GetName(typeof(ReferenceDoseUnitOfMeasureDTO), Convert.ToInt32(deserializedHealthReferenceData.Treatment.Dose.DoseUnitOfMeasure)).ToLower();

                var dosageString = new StringBuilder();
                // Uses the same "count x amount unit" text as EventDataRows, with AmountPerDose
                // taken from the Dose object.
                dosageString.AppendFormat("{0} x {1}", doseCount, doseCount > 1 ? $"{deserializedHealthReferenceData.Treatment.Dose.AmountPerDose} {unitOfMeasure}s" : $"{deserializedHealthReferenceData.Treatment.Dose.AmountPerDose} {unitOfMeasure}".ToLower());
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Dosage", dosageString.ToString()));

                // The return-to-vat row sits inside the treatment branch, so it never appears for
                // an event without a treatment.
                if (deserializedHealthReferenceData.ReturnToVatDate != null)
                {
                    // The nullable date is cast to DateTime and formatted by the shared date
                    // extension with true.
                    dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Return to vat date", ((DateTime)deserializedHealthReferenceData.ReturnToVatDate).GetDateTheWayEliLikesIt(true)));
                }
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", "No treatment"));
            }

            if (deserializedHealthReferenceData.VetRecommendedMilkWithhold != null)
            {
                string stringWithHoldingPeriod = String.Empty;
                // UnitOfDuration is parsed as JSON text into the duration enum, whose lower-cased
                // name becomes the unit word.
                TreatmentDurationUnitDTO unitOfMeasureEnum = JsonConvert.DeserializeObject<TreatmentDurationUnitDTO>(deserializedHealthReferenceData.VetRecommendedMilkWithhold.UnitOfDuration);
                // Only a duration of exactly 1 stays singular; 0, 2 and larger values get an s.
                if (deserializedHealthReferenceData.VetRecommendedMilkWithhold.Duration == 1)
                {
                    stringWithHoldingPeriod = $"{deserializedHealthReferenceData.VetRecommendedMilkWithhold.Duration} {unitOfMeasureEnum.ToString().ToLower()}";
                }
                else
                {
                    stringWithHoldingPeriod = $"{deserializedHealthReferenceData.VetRecommendedMilkWithhold.Duration} {unitOfMeasureEnum.ToString().ToLower()}s";
                }
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Milk withholding", stringWithHoldingPeriod));
            }

            if (deserializedHealthReferenceData.VetRecommendedMeatWithholdDays != null)
            {
                // The day count is converted to int only to choose singular or plural; the printed
                // number is the original value.
                int withholdDay = Convert.ToInt32(deserializedHealthReferenceData.VetRecommendedMeatWithholdDays);
                string stringWithHoldingPeriod = String.Empty;
                if (withholdDay == 1)
                {
                    // A value of 1 prints "1 day"; a value of 5 prints "5 days".
                    stringWithHoldingPeriod = $"{deserializedHealthReferenceData.VetRecommendedMeatWithholdDays} day";
                }
                else
                {
                    stringWithHoldingPeriod = $"{deserializedHealthReferenceData.VetRecommendedMeatWithholdDays} days";
                }
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Meat withholding", stringWithHoldingPeriod));
            }

            return dataRows;
        }

        /// <summary>
        /// Builds the full recent activity rows for a dose event, trying reference records, then
        /// holding pen events, then the recent activity store, and returning an empty list when the
        /// id is missing or unknown.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData, DataContext dataContext)
        {
            List<HoldingPenEventHelper.HoldingPenEventDataRow> dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            eventData.TryGetValue("HealthRecordId", out object healthRecordId);

            if (healthRecordId != null)
            {
                // Same parsing rule as the other methods: the value must be a Guid or valid GUID
                // text.
                Guid guid = Guid.Parse(healthRecordId.ToString());

                if (referenceData.ReferenceHealthRecords.ContainsKey(guid))
                {
                    // This branch repeats the row order of BuildRecentActivityRows but reads the
                    // reference record's own fields.
                    ReferenceHealthRecord healthRecord = referenceData.ReferenceHealthRecords[guid];

                    string completedConditionCode = null;

                    if (healthRecord.Data.ConditionCode != null)
                        completedConditionCode = healthRecord.Data.ConditionCode;

                    // Diagnosis lookup follows the same rule as BuildRecentActivityRows: the code
                    // must be non-empty and match a known diagnosis type.
                    if (!string.IsNullOrEmpty(completedConditionCode) && referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == completedConditionCode) != null)
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == completedConditionCode).Description));
                    }
                    else
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", "No diagnosis"));
                    }

                    if (healthRecord.Data.Treatment != null)
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", healthRecord.Data.Treatment.Product.Description));
                        // Applied doses take priority; PlannedDoses.Count is used when Summary is
                        // null.
                        int doseCount = healthRecord.Data.Treatment.Summary?.AppliedDoseCount ?? healthRecord.Data.Treatment.PlannedDoses.Count;

                        string unitOfMeasure = "Unknown unit";
                        if (healthRecord.Data.Treatment.DoseUnitOfMeasure != null)
                            unitOfMeasure = Enum.GetName(typeof(ReferenceDoseUnitOfMeasureDTO), healthRecord.Data.Treatment.DoseUnitOfMeasure.Value).ToLower();

                        var dosageString = new StringBuilder();
                        // Produces the same dosage text as EventDataRows, for example "2 x 10 us"
                        // for two doses of 10 in unit u.
                        dosageString.AppendFormat("{0} x {1}", doseCount, doseCount > 1 ? $"{healthRecord.Data.Treatment.DoseAmount} {unitOfMeasure}s" : $"{healthRecord.Data.Treatment.DoseAmount} {unitOfMeasure}".ToLower());
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Dosage", dosageString.ToString()));

                        if (healthRecord.Data.ReturnToVatDate != null)
                        {
                            // ReturnToVatDate is a nullable offset value here, so its DateTime
                            // part is what gets formatted.
                            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Return to vat date", healthRecord.Data.ReturnToVatDate.Value.DateTime.GetDateTheWayEliLikesIt(true)));
                        }
                    }
                    else
                    {
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", "No treatment"));
                    }

                    if (healthRecord.Data.VetRecommendedMilkWithholdDuration != null)
                    {
                        string stringWithHoldingPeriod = String.Empty;                      
                        // The milk unit comes as a ready-made string from the record, not from the
                        // JSON enum used in BuildRecentActivityRows.
                        string unitCode = healthRecord.Data.VetRecommendedMilkWithholdUnitOfDurationValue;
                        // Only a duration of exactly 1 keeps the unit singular.
                        if (healthRecord.Data.VetRecommendedMilkWithholdDuration == 1)
                        {
                            stringWithHoldingPeriod = $"{healthRecord.Data.VetRecommendedMilkWithholdDuration} {unitCode.ToLower()}";
                        }
                        else
                        {
                            stringWithHoldingPeriod = $"{healthRecord.Data.VetRecommendedMilkWithholdDuration} {unitCode.ToLower()}s";
                        }
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Milk withholding", stringWithHoldingPeriod));
                    }

                    if (healthRecord.Data.VetRecommendedMeatWithholdDays != null)
                    {
                        // The int is used only for the singular or plural choice; 1 gives "1 day",
                        // any other value gives "N days".
                        int withholdDay = Convert.ToInt32(healthRecord.Data.VetRecommendedMeatWithholdDays);
                        string stringWithHoldingPeriod = String.Empty;
                        if (withholdDay == 1)
                        {
                            stringWithHoldingPeriod = $"{healthRecord.Data.VetRecommendedMeatWithholdDays} day";
                        }
                        else
                        {
                            stringWithHoldingPeriod = $"{healthRecord.Data.VetRecommendedMeatWithholdDays} days";
                        }
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Meat withholding", stringWithHoldingPeriod));
                    }
                }
                else
                {
                    // Holding pen events are checked before the recent activity store, so an id
                    // found in both uses the holding pen copy.
                    HoldingPenEventModel holdingPenEvent = referenceData.HoldingPenEvents.FirstOrDefault(x => x.Id == guid);
                    if (holdingPenEvent != null)
                    {
                        // The event's JSON payload is deserialized and formatted; the returned
                        // list replaces the empty one.
                        dataRows = BuildRecentActivityRows(JsonConvert.DeserializeObject<HealthPlanEventDTO>(holdingPenEvent.EventData), referenceData, dataContext);
                    }
                    else
                    {
                        // Queries the recent activity store with a one-element id list and uses
                        // the first match, if any.
                        var recentActivityEvent = dataContext.RecentActivity.GetEventData(new List<Guid>() { guid }).FirstOrDefault();
                        if (recentActivityEvent != null)
                            dataRows = BuildRecentActivityRows(JsonConvert.DeserializeObject<HealthPlanEventDTO>(recentActivityEvent.EventData), referenceData, dataContext);
                    }
                }
            }

            return dataRows;
        }
    }
}
