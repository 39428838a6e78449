/*
 * Converts health-event data between three shapes: loose key/value dictionaries that become
 * labelled display rows or a one-line diagnosis summary, the typed HealthPlanEventDTO, and a flat
 * HealthEventData object serialized to JSON. Reference data turns diagnosis and treatment codes
 * into descriptions. The two ConvertToHealthEventDTO methods start from holding-pen JSON and
 * overwrite it with values from the local HealthEvent. They rebuild planned doses either from the
 * event's own dose times through SetDTOPlannedDoses or from an earlier treatment, such as one
 * extracted by GetTreatmentDTOFromHoldingPenData. Milk withholding is written as a JSON-encoded
 * unit string, and the display methods parse it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    /// <summary>
    /// Every member is static and reads only its arguments, so there is no shared state and calls
    /// can be made in any order.
    /// </summary>
    public static class HealthRecordTranslator
    {
        /// <summary>
        /// Returns the description of the diagnosis whose code matches ConditionCode. It falls back
        /// to "No diagnosis" when the key is missing, the value is null or empty, or no reference
        /// entry matches. A non-null value must be a string, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public static string Summary(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            string conditionCode = null;

            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.ConditionCode), out object conditionCodeObject))
            {
                if (conditionCodeObject != null)
                {
                    conditionCode = (string)conditionCodeObject;
                }
            }

            if (!String.IsNullOrEmpty(conditionCode))
            {
                // When several reference entries share a code, FirstOrDefault picks the first one,
                // both for the test and for the returned description.
                if (referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == conditionCode) != null)
                {
                    return referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == conditionCode).Description;
                }
            }

            return "No diagnosis";
        }

        /// <summary>
        /// Builds the labelled rows for the full event detail view, in a fixed order: quarters,
        /// diagnosis, treatment and dosage, first and last dose, separation, milk, meat, return to
        /// vat, given by. Some rows appear only when their key is present. Meat withholding, return
        /// to vat and given by are added on every call, with an empty value when there is no data.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            List<HoldingPenEventHelper.HoldingPenEventDataRow> dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            // These locals hold parsed pieces of the dictionary. Each stays null when its key is
            // absent or its value fails to parse, and later sections test them before use.
            string conditionCode = null;
            EnrolledTreatmentDTO treatment = null;
            HealthPlanEventPlannedDoseDTO[] plannedDoses = null;
            SeparationDTO separate = null;
            DurationTypeDTO duration = null;

            // The quarters row is added only when the key exists with a non-null value. That
            // value's string form is parsed as a JSON object of per-quarter flags.
            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.AffectedBodyPart), out object quartersAffectedObject))
            {
                if (quartersAffectedObject != null)
                {
                    Dictionary<string, object> quartersAffected = JsonConvert.DeserializeObject<Dictionary<string, object>>(quartersAffectedObject.ToString());

                    if (quartersAffected != null)
                    {
                        // Builds a comma-separated list in the fixed order LF, RF, LR, RR. For
                        // example, LF false, RF true, LR missing and RR true gives "RF, RR".
                        // Missing keys and false flags add nothing.
                        string quartersAffectedSummaryText = string.Empty;

                        if (quartersAffected.TryGetValue(nameof(AffectedBodyPartDTO.LF), out object lf))
                        {
                            if ((bool)lf)
                            {
                                quartersAffectedSummaryText += "LF";
                            }
                        }

                        if (quartersAffected.TryGetValue(nameof(AffectedBodyPartDTO.RF), out object rf))
                        {
                            // The separator is added only once some earlier quarter has been
                            // written, so the first true flag never gets a leading comma.
                            if ((bool)rf && !string.IsNullOrEmpty(quartersAffectedSummaryText))
                            {
                                quartersAffectedSummaryText += ", RF";
                            }
                            else if ((bool)rf)
                            {
                                quartersAffectedSummaryText += "RF";
                            }
                        }

                        if (quartersAffected.TryGetValue(nameof(AffectedBodyPartDTO.LR), out object lr))
                        {
                            if ((bool)lr && !string.IsNullOrEmpty(quartersAffectedSummaryText))
                            {
                                quartersAffectedSummaryText += ", LR";
                            }
                            else if ((bool)lr)
                            {
                                quartersAffectedSummaryText += "LR";
                            }
                        }

                        if (quartersAffected.TryGetValue(nameof(AffectedBodyPartDTO.RR), out object rr))
                        {
                            if ((bool)rr && !string.IsNullOrEmpty(quartersAffectedSummaryText))
                            {
                                quartersAffectedSummaryText += ", RR";
                            }
                            else if ((bool)rr)
                            {
                                quartersAffectedSummaryText += "RR";
                            }
                        }

                        // If every flag is false or missing, the row is still added with an empty
                        // value.
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Quarters affected", quartersAffectedSummaryText));
                    }
                    else
                    {
                        // Reached when the JSON text parses to null, for example the literal null.
                        // The label is kept with an empty value.
                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Quarters affected", ""));
                    }
                }
            }

            // A missing or null code gives "No diagnosis". An empty string adds no Diagnosis row
            // at all. A code with no reference match also shows "No diagnosis".
            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.ConditionCode), out object conditionCodeObject) && conditionCodeObject != null)
            {
                conditionCode = (string)conditionCodeObject;

                StringBuilder currentDiagnosisText = new StringBuilder();

                if (!String.IsNullOrEmpty(conditionCode))
                {
                    DiagnosisType diagnosis = referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == conditionCode);

                    if (diagnosis != null)
                    {
                        currentDiagnosisText.AppendLine(diagnosis.Description);
                    }

                    dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", diagnosis?.Description ?? "No diagnosis"));
                }
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", "No diagnosis"));
            }


            // The value's string form is parsed as JSON into a typed treatment. If that parse
            // yields null, the empty-Treatment branch below is taken.
            if (eventData.TryGetValue("Treatment", out object treatmentObject))
            {
                if (treatmentObject != null)
                {
                    treatment = JsonConvert.DeserializeObject<EnrolledTreatmentDTO>(treatmentObject.ToString());
                }
            }

            // Without a treatment, only an empty Treatment row is added, with no dosage or
            // dose-date rows.
            if (treatment != null)
            {
                // A product code with no matching treatment type shows an empty description rather
                // than a placeholder.
                TreatmentType typeOfTreatment = referenceData.TreatmentTypes.FirstOrDefault(x => x.Code == treatment.ProductCode);
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", typeOfTreatment?.Description ?? ""));

                // The applied count from Summary wins whenever Summary exists. Otherwise the
                // planned-dose count is used, and 0 when there are no planned doses. For example,
                // Summary null with 4 planned doses gives 4.
                int numberOfDoses = treatment.Summary != null ? treatment.Summary.AppliedDoseCount : (treatment.PlannedDoses?.Count() ?? 0);
                string doseUnit = "Unknown unit";
                // Enum.TryParse accepts either a member name or numeric text. When the unit cannot
                // be parsed, the text "Unknown unit" is shown instead.
                if (Enum.TryParse(treatment.Dose.DoseUnitOfMeasure, out DosageUnits dosageUnit))
                {
                    doseUnit = Enum.GetName(typeof(DosageUnits), dosageUnit);
                }

                StringBuilder dosageSummaryText = new StringBuilder();
                // For 3 doses of 5 the result is "3 x 5 <unit>s". For 1 or 0 doses no plural "s"
                // is added. The whole string is lowercased afterwards, including the unit name.
                dosageSummaryText.AppendFormat("{0} x {1}", numberOfDoses, numberOfDoses > 1 ? $"{treatment.Dose.AmountPerDose} {doseUnit}s" : $"{treatment.Dose.AmountPerDose} {doseUnit}");
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Dosage", dosageSummaryText.ToString().ToLower()));

                // The same treatment text is parsed a second time, as a dictionary, to reach the
                // raw PlannedDoses value independently of the typed parse above.
                Dictionary<string, object> treatmentData = JsonConvert.DeserializeObject<Dictionary<string, object>>(treatmentObject.ToString());

                if (treatmentData != null)
                {

                    if (treatmentData.TryGetValue(nameof(EnrolledTreatmentDTO.PlannedDoses), out object plannedDosesResults))
                    {
                        if (plannedDosesResults != null)
                        {
                            plannedDoses = JsonConvert.DeserializeObject<HealthPlanEventPlannedDoseDTO[]>(plannedDosesResults.ToString());

                            if (plannedDoses != null)
                            {
                                if (plannedDoses.Any())
                                {
                                    // Doses are sorted by DateTime, and a null DateTime sorts
                                    // before every date. An undated dose can therefore be picked
                                    // as first, and then no first-dose rows are added.
                                    HealthPlanEventPlannedDoseDTO firstPlannedDose = plannedDoses.OrderBy(x => x.DateTime).First();

                                    if (firstPlannedDose.DateTime.HasValue)
                                    {
                                        string firstDoseDescription = firstPlannedDose.DateTime.Value.GetDateTheWayEliLikesIt(false) ?? "";
                                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Planned first dose", firstDoseDescription));

                                        // The administered row is nested under the planned-date
                                        // row, so it never appears without a planned first-dose
                                        // date.
                                        if (firstPlannedDose.DateAdministered.HasValue)
                                        {
                                            string firstDoseGivenDescription = firstPlannedDose.DateAdministered.Value.GetDateTheWayEliLikesIt(false) ?? "";
                                            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("First dose administered", firstDoseGivenDescription));
                                        }
                                    }

                                    // Last-dose rows need at least two doses, so a single dose is
                                    // never reported as both first and last.
                                    if (plannedDoses.Length > 1)
                                    {
                                        HealthPlanEventPlannedDoseDTO lastPlannedDose = plannedDoses.OrderBy(x => x.DateTime).Last();

                                        if (lastPlannedDose.DateTime.HasValue)
                                        {
                                            string lastDoseDescription = lastPlannedDose.DateTime.Value.GetDateTheWayEliLikesIt(false) ?? "";
                                            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Planned last dose", lastDoseDescription));

                                            if (lastPlannedDose.DateAdministered.HasValue)
                                            {
                                                string lastDoseGivenDescription = lastPlannedDose.DateAdministered.Value.GetDateTheWayEliLikesIt(false) ?? "";
                                                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Last dose administered", lastDoseGivenDescription));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", ""));
            }

            // The separation row appears only when the key holds a value that parses. A missing
            // separation date gives an empty value rather than no row.
            if (eventData.TryGetValue("Separate", out object separateObject))
            {
                if (separateObject != null)
                {
                    separate = JsonConvert.DeserializeObject<SeparationDTO>(separateObject.ToString());

                    if (separate != null)
                    {
                        if (separate.DateAnimalSeparated != null)
                        {
                            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Separation date", separate.DateAnimalSeparated.Value.GetDateTheWayEliLikesIt(false)));
                        }
                        else
                        {
                            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Separation date", ""));
                        }
                    }
                }
            }

            // A missing or null withholding value adds an empty row. A value that parses to null
            // adds no row.
            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.VetRecommendedMilkWithhold), out object milkDurationObject) && milkDurationObject != null)
            {
                duration = JsonConvert.DeserializeObject<DurationTypeDTO>(milkDurationObject.ToString());

                if (duration != null)
                {
                    string milkDurationSummaryText = string.Empty;

                    // UnitOfDuration is itself JSON text. Numeric text such as "1" becomes the
                    // enum member with value 1, which matches the integer-as-string form that
                    // ConvertToHealthEventDTO writes.
                    TreatmentDurationUnitDTO unitOfDuration = JsonConvert.DeserializeObject<TreatmentDurationUnitDTO>(duration.UnitOfDuration);

                    // Only exactly 1 is singular. A Duration of 3 with a Day unit becomes "3
                    // days", and 0 becomes "0 <unit>s".
                    if (duration.Duration == 1)
                    {
                        milkDurationSummaryText = $"{duration.Duration} {unitOfDuration.ToString().ToLower()}";
                    }
                    else
                    {
                        milkDurationSummaryText = $"{duration.Duration} {unitOfDuration.ToString().ToLower()}s";
                    }

                    dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Milk withholding period", milkDurationSummaryText));
                }
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Milk withholding period", ""));
            }

            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.VetRecommendedMeatWithholdDays), out object meatWithholdPeriodObject) && meatWithholdPeriodObject != null)
            {
                // The integer is used only to choose the suffix. The text prints the original
                // object, so a value of 1 gives "1 day" and 5 gives "5 days".
                int meatWithholdPeriodInDays = Convert.ToInt32(meatWithholdPeriodObject);
                string meatWithholdPeriodDaysSummaryText = string.Empty;

                if (meatWithholdPeriodInDays == 1)
                {
                    meatWithholdPeriodDaysSummaryText = $"{meatWithholdPeriodObject} day";
                }
                else
                {
                    meatWithholdPeriodDaysSummaryText = $"{meatWithholdPeriodObject} days";
                }

                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Meat withholding period", meatWithholdPeriodDaysSummaryText));
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Meat withholding period", ""));
            }

            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.ReturnToVatDate), out object returnToVatDateObject) && returnToVatDateObject != null)
            {
                // The value must already be a boxed DateTime. A string here would throw
                // InvalidCastException.
                DateTime returnToVatDate = (DateTime)returnToVatDateObject;
                // This date is formatted with the flag true, while the dose and separation dates
                // in this file pass false.
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Return to vat date", returnToVatDate.GetDateTheWayEliLikesIt(true)));
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Return to vat date", ""));
            }

            // The Given by row is always last. It uses the value's ToString when present and an
            // empty string otherwise.
            dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Given by", eventData.TryGetValue("GivenBy", out object givenByObject) && givenByObject != null ? givenByObject.ToString() : string.Empty));

            return dataRows;
        }

        /// <summary>
        /// Flattens a typed DTO into HealthEventData and returns it serialized with Json.NET. Any
        /// field not set below keeps the default of HealthEventData.
        /// </summary>
        public static string SerializedHealthEventData(HealthPlanEventDTO eventData, EventSummaryReferenceData referenceData)
        {
            HealthEventData healthEventData = new HealthEventData();

            string conditionCode = null;
            EnrolledTreatmentDTO treatment = null;
            List<HealthPlanEventPlannedDoseDTO> plannedDoses = null;
            SeparationDTO separate = null;
            DurationTypeDTO duration = null;

            // A null code sets "No diagnosis". An empty string sets neither the code nor the
            // description, so both keep their defaults.
            if (eventData.ConditionCode != null)
            {
                conditionCode = eventData.ConditionCode;
                if (!String.IsNullOrEmpty(conditionCode))
                {
                    healthEventData.DiagnosisCode = conditionCode;
                    DiagnosisType diagnosis = referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == conditionCode);
                    healthEventData.DiagnosisDescription = diagnosis?.Description ?? "No diagnosis";
                }
            }
            else
            {
                healthEventData.DiagnosisCode = null;
                healthEventData.DiagnosisDescription = "No diagnosis";
            }

            if (eventData.Treatment != null)
            {
                treatment = eventData.Treatment;

                if (treatment != null)
                {
                    healthEventData.Treatment = treatment;
                    healthEventData.TreatmentCode = treatment.ProductCode;
                    // Unlike the display rows, an unknown product code leaves TreatmentDescription
                    // null here rather than an empty string.
                    TreatmentType typeOfTreatment = referenceData.TreatmentTypes.FirstOrDefault(x => x.Code == treatment.ProductCode);
                    healthEventData.TreatmentDescription = typeOfTreatment?.Description;

                    // Uses the same precedence as the display rows: Summary's applied count first,
                    // then the planned-dose count, then 0.
                    int numberOfDoses = treatment.Summary != null ? treatment.Summary.AppliedDoseCount : (treatment.PlannedDoses?.Count() ?? 0);
                    healthEventData.NumberOfDoses = numberOfDoses;

                    // When the unit text cannot be parsed, DoseUnitOfMeasure keeps its default.
                    // DoseAmount is copied whenever a treatment exists.
                    if (Enum.TryParse(treatment.Dose.DoseUnitOfMeasure, out DosageUnits dosageUnit))
                    {
                        healthEventData.DoseUnitOfMeasure = dosageUnit;
                    }
                    healthEventData.DoseAmount = treatment.Dose.AmountPerDose;

                    if (treatment.PlannedDoses != null)
                    {
                        plannedDoses = treatment.PlannedDoses;

                        if (plannedDoses != null)
                        {
                            if (plannedDoses.Any())
                            {
                                // This is the earliest dose by DateTime. Undated doses sort first,
                                // and if one is picked, no schedule fields are filled in.
                                HealthPlanEventPlannedDoseDTO firstPlannedDose = plannedDoses.OrderBy(x => x.DateTime).First();

                                if (firstPlannedDose.DateTime.HasValue)
                                {
                                    healthEventData.ScheduledFirstDoseDate = firstPlannedDose.DateTime.Value;
                                    // FirstDoseGiven reflects only whether the earliest dose has
                                    // an administered date, not any later dose.
                                    healthEventData.FirstDoseGiven = firstPlannedDose.DateAdministered.HasValue;

                                    // Frequency is computed only with two or more doses, which
                                    // also meets the helper's need for a non-empty list. A single
                                    // dose keeps the default frequency values.
                                    if (plannedDoses.Count > 1)
                                    {
                                        (int Frequency, Interval interval) = GetPlannedDoseFrequencyAndInterval(plannedDoses);
                                        healthEventData.Frequency = Frequency;
                                        healthEventData.FrequencyInterval = interval;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no treatment, the interval is set explicitly to Hour and the first dose to
                // not given, so the serialized data carries these values rather than type
                // defaults.
                healthEventData.TreatmentDescription = "No treatment";
                healthEventData.FrequencyInterval = Interval.Hour;
                healthEventData.FirstDoseGiven = false;
            }

            if (eventData.AffectedBodyPart != null)
            {
                AffectedBodyPartDTO affectedBodyPart = eventData.AffectedBodyPart;

                if (affectedBodyPart != null)
                {
                    // Quarter flags are copied only when AffectedBodyPart is present. Otherwise
                    // every flag keeps its default.
                    healthEventData.IsLFAffected = affectedBodyPart.LF;
                    healthEventData.IsLRAffected = affectedBodyPart.LR;
                    healthEventData.IsRFAffected = affectedBodyPart.RF;
                    healthEventData.IsRRAffected = affectedBodyPart.RR;
                }
            }

            if (eventData.Separate != null)
            {
                separate = eventData.Separate;

                if (separate != null)
                {
                    // IsSeparated is true exactly when a separation date exists. The
                    // AnimalSeparated flag on the DTO is not consulted.
                    healthEventData.IsSeparated = separate.DateAnimalSeparated != null ? true : false;
                }
            }

            if (eventData.VetRecommendedMeatWithholdDays != null)
            {
                healthEventData.MeatWithholdingPeriod = Convert.ToInt32(eventData.VetRecommendedMeatWithholdDays);
            }

            if (eventData.VetRecommendedMilkWithhold != null)
            {
                duration = eventData.VetRecommendedMilkWithhold;

                if (duration != null)
                {
                    int milkWithholdingPeriod = 0;
                    TreatmentDurationUnitDTO unitOfDuration = JsonConvert.DeserializeObject<TreatmentDurationUnitDTO>(duration.UnitOfDuration);
                    // Day units store the count and set MilkWithholdingInDays. Milking units
                    // multiply by 12, so 2 milkings stores 24 and the in-days flag is not set. Any
                    // other unit stores the count as is.
                    if (unitOfDuration == TreatmentDurationUnitDTO.Day)
                    {
                        milkWithholdingPeriod = duration.Duration;
                        healthEventData.MilkWithholdingInDays = true;
                    }
                    else if (unitOfDuration == TreatmentDurationUnitDTO.Milking)
                    {
                        milkWithholdingPeriod = duration.Duration * 12;
                    }
                    else
                    {
                        milkWithholdingPeriod = duration.Duration;
                    }
                    healthEventData.MilkWithholdingPeriod = milkWithholdingPeriod;
                }
            }

            if (eventData.GivenBy != null)
            {
                healthEventData.GivenBy = eventData.GivenBy;
            }

            // The returned string is the whole result. No state is kept, so each call serializes a
            // fresh HealthEventData.
            string serialisedEventData = JsonConvert.SerializeObject(healthEventData);

            return serialisedEventData;
        }

        /// <summary>
        /// Finds a regular dose spacing. Equal gaps that are whole days give (days, Day), for
        /// example doses 48 hours apart give (2, Day). Other equal gaps give (hours, Hour), for
        /// example 12 hours apart gives (12, Hour). Unequal gaps give (0, Custom). A single dose
        /// leaves the loop unrun and returns (0, Hour).
        /// </summary>
        public static (int Frequency, Interval interval) GetPlannedDoseFrequencyAndInterval(List<HealthPlanEventPlannedDoseDTO> plannedDoses)
        {
            // Sorting first makes each gap positive. Undated doses sort to the front.
            List<HealthPlanEventPlannedDoseDTO> orderedDoses = plannedDoses.OrderBy(x => x.DateTime).ToList();

            TimeSpan previousIntervalSpan = TimeSpan.Zero;
            int frequencyPeriod = 0;
            Interval typeOfInterval = Interval.Hour;

            // First needs a non-empty list. The only caller here passes lists with more than one
            // dose.
            HealthPlanEventPlannedDoseDTO previousDose = orderedDoses.First();

            // Each pass measures the gap between this dose and the last dated dose seen before it.
            for (int i = 1; i < orderedDoses.Count; i++)
            {
                HealthPlanEventPlannedDoseDTO dose = orderedDoses.ElementAt(i);

                // A dose without a DateTime is skipped, and previousDose stays on the earlier
                // dose.
                if (dose.DateTime.HasValue)
                {
                    TimeSpan? intervalSpan = dose.DateTime - previousDose.DateTime;

                    // If the current interval value doesn't match the previous check, then the dose is custom and no frequency interval can be set
                    if (i > 1)
                    {
                        // Gaps are compared by exact total hours. For doses at 0, 24 and 72 hours,
                        // the second gap of 48 differs from 24, giving (0, Custom).
                        if (intervalSpan.Value.TotalHours != previousIntervalSpan.TotalHours)
                        {
                            frequencyPeriod = 0;
                            typeOfInterval = Interval.Custom;
                            break;
                        }
                    }

                    if (intervalSpan != null)
                    {
                        // The cast truncates, so a gap of 36.5 hours counts as 36, which is not a
                        // whole number of days and gives (36, Hour).
                        int timeHours = (int)intervalSpan.Value.TotalHours;

                        if (timeHours % 24 == 0)
                        {
                            frequencyPeriod = timeHours / 24;
                            typeOfInterval = Interval.Day;
                        }
                        else
                        {
                            frequencyPeriod = timeHours;
                            typeOfInterval = Interval.Hour;
                        }

                        // Remembering this gap and dose lets the next pass compare against it.
                        previousIntervalSpan = intervalSpan.Value;
                        previousDose = dose;
                    }
                    // Can't set frequency interval because the interval is custom
                    else
                    {
                        frequencyPeriod = 0;
                        typeOfInterval = Interval.Custom;
                        break;
                    }
                }
            }

            // The result reflects the last gap examined, which equals every earlier gap unless the
            // loop broke out with Custom.
            return (frequencyPeriod, typeOfInterval);
        }

        /// <summary>
        /// Rebuilds a DTO from holding-pen JSON, then overwrites it with values from the local
        /// health event, which win over the JSON. It reads the same-named fields that
        /// SerializedHealthEventData fills.
        /// </summary>
        public static HealthPlanEventDTO ConvertToHealthEventDTO(string holdingPenEventData, AnimalEvent animalEvent)
        {
            HealthPlanEventDTO dto = JsonConvert.DeserializeObject<HealthPlanEventDTO>(holdingPenEventData);
            // Callers must pass a HealthEvent. Any other subtype gives null here, and the first
            // access to Data throws.
            HealthEvent eventData = animalEvent as HealthEvent;

            dto.Date = animalEvent.EventDate.ToLocalTime();

            // A treatment code decides between filling all treatment-dependent fields and clearing
            // them all.
            if (!String.IsNullOrEmpty(eventData.Data.TreatmentCode))
            {
                if (dto.Treatment == null)
                {
                    // An empty shell with a blank dose and an empty planned-dose list lets the
                    // following steps write into Dose and PlannedDoses without null checks.
                    dto.Treatment = new EnrolledTreatmentDTO()
                    {
                        Dose = new DoseTypeDTO(),
                        PlannedDoses = new List<HealthPlanEventPlannedDoseDTO>(),
                        ProductCode = eventData.Data.TreatmentCode
                    };
                }

                if (eventData.Data.DoseAmount != null)
                {
                    if (eventData.Data.DoseUnitOfMeasure != null)
                    {
                        // The dose is written only when both amount and unit exist. The unit is
                        // sent as the enum's numeric text, which Enum.TryParse in the display
                        // methods reads back.
                        dto.Treatment.Dose.AmountPerDose = (decimal)eventData.Data.DoseAmount.Value;
                        dto.Treatment.Dose.DoseUnitOfMeasure = ((int)eventData.Data.DoseUnitOfMeasure.Value).ToString();
                    }
                }

                // Need to re-calculate planned doses because if some didn't offline, it should only send offline one to the server, even if frequency doses is different
                SetDTOPlannedDoses(dto, eventData);

                // Set again after the planned doses so the local code also replaces a product code
                // that came from the JSON.
                dto.Treatment.ProductCode = eventData.Data.TreatmentCode;

                if (eventData.Data.MilkWithholdingPeriod != null)
                {
                    // In-days data is sent with the Day unit, and anything else with the Hour
                    // unit. A 2-milking withhold stored as 24 is therefore sent as 24 hours.
                    int milkWithholdingDurationInDays = eventData.Data.MilkWithholdingInDays == true ? (int)TreatmentDurationUnitDTO.Day : (int)TreatmentDurationUnitDTO.Hour;

                    dto.VetRecommendedMilkWithhold = new DurationTypeDTO
                    {
                        Duration = eventData.Data.MilkWithholdingPeriod.Value,
                        UnitOfDuration = milkWithholdingDurationInDays.ToString()
                    };
                }
                else
                {
                    dto.VetRecommendedMilkWithhold = null;
                }

                // Copied even when null, so the local event can clear a meat period that was
                // present in the JSON.
                dto.VetRecommendedMeatWithholdDays = eventData.Data.MeatWithholdingPeriod;

                DateTime? returnToVatDate = eventData.CalculateReturnToVatDate();
                if (returnToVatDate.HasValue)
                {
                    // Unspecified times are treated as UTC by ToLocalTime. Marking the value Local
                    // first keeps the wall-clock time unchanged.
                    dto.ReturnToVatDate = DateTime.SpecifyKind(returnToVatDate.Value, DateTimeKind.Local).ToLocalTime();
                    // The "tt" designator depends on the current culture. Uppercasing and removing
                    // dots turns a form such as "p.m." into "PM".
                    dto.ReturnToVatTimeOfDay = dto.ReturnToVatDate.Value.ToString("tt").ToUpper().Replace(".", "");
                }
                else
                {
                    dto.ReturnToVatDate = null;
                    dto.ReturnToVatTimeOfDay = null;
                }
            }
            else
            {
                // Without a treatment code, every treatment-dependent field is cleared, so the
                // JSON cannot keep a stale withholding or return-to-vat value.
                dto.Treatment = null;
                dto.VetRecommendedMeatWithholdDays = null;
                dto.VetRecommendedMilkWithhold = null;
                dto.ReturnToVatDate = null;
                dto.ReturnToVatTimeOfDay = null;
            }

            // These fields are overwritten whether or not there is a treatment.
            dto.ConditionCode = eventData.Data.DiagnosisCode;
            dto.AffectedBodyPart = new AffectedBodyPartDTO(eventData.Data.IsLFAffected, eventData.Data.IsRFAffected, eventData.Data.IsLRAffected, eventData.Data.IsRRAffected);
            dto.IsComplete = eventData.Data.IsCompleted;
            // The separation date is the event date when the animal is separated, and null
            // otherwise.
            dto.Separate = new SeparationDTO() { AnimalSeparated = eventData.Data.IsSeparated, DateAnimalSeparated = !eventData.Data.IsSeparated ? null : eventData.EventDate.ToLocalTime() };

            // An empty local GivenBy keeps the value that came from the JSON instead of blanking
            // it.
            if (!string.IsNullOrEmpty(eventData.Data.GivenBy))
            {
                dto.GivenBy = eventData.Data.GivenBy;
            }

            return dto;
        }

        /// <summary>
        /// Parses the whole holding-pen JSON and returns only its treatment, which is null when the
        /// JSON has none.
        /// </summary>
        public static EnrolledTreatmentDTO GetTreatmentDTOFromHoldingPenData(string holdingPenEventData)
        {
            HealthPlanEventDTO dto = JsonConvert.DeserializeObject<HealthPlanEventDTO>(holdingPenEventData);
            return dto.Treatment;
        }

        /// <summary>
        /// Behaves like ConvertToHealthEventDTO, except that planned doses come from
        /// originalTreatmentData when it is given. The dose times and administered dates stored
        /// there are kept instead of being recomputed.
        /// </summary>
        public static HealthPlanEventDTO ConvertToHealthEventDTOWithOriginalPlannedDoses(string holdingPenEventData, AnimalEvent animalEvent, EnrolledTreatmentDTO originalTreatmentData)
        {
            HealthPlanEventDTO dto = JsonConvert.DeserializeObject<HealthPlanEventDTO>(holdingPenEventData);
            HealthEvent eventData = animalEvent as HealthEvent;

            dto.Date = animalEvent.EventDate.ToLocalTime();

            if (!String.IsNullOrEmpty(eventData.Data.TreatmentCode))
            {
                if (dto.Treatment == null)
                {
                    dto.Treatment = new EnrolledTreatmentDTO()
                    {
                        Dose = new DoseTypeDTO(),
                        PlannedDoses = new List<HealthPlanEventPlannedDoseDTO>(),
                        ProductCode = eventData.Data.TreatmentCode
                    };
                }

                if (eventData.Data.DoseAmount != null)
                {
                    if (eventData.Data.DoseUnitOfMeasure != null)
                    {
                        dto.Treatment.Dose.AmountPerDose = (decimal)eventData.Data.DoseAmount.Value;
                        dto.Treatment.Dose.DoseUnitOfMeasure = ((int)eventData.Data.DoseUnitOfMeasure.Value).ToString();
                    }
                }

                // Reverted back to original planned doses (so times including doses that had start already with miss validation error and doses that we are told are "late"
                if (originalTreatmentData != null)
                {
                    // The list is cleared, then refilled with new dose objects that carry only the
                    // date, administered date, id and source of each original dose.
                    var originalPlannedDoses = originalTreatmentData.PlannedDoses;
                    dto.Treatment.PlannedDoses.Clear();
                    foreach (var plannedDose in originalPlannedDoses)
                    {
                        dto.Treatment.PlannedDoses.Add(new HealthPlanEventPlannedDoseDTO()
                        {
                            DateTime = plannedDose.DateTime,
                            DateAdministered = plannedDose.DateAdministered,
                            PlannedDoseId = plannedDose.PlannedDoseId,
                            Source = plannedDose.Source,
                        });
                    }
                }
                else
                {
                    // Without an original treatment, doses are rebuilt from the local event
                    // exactly as in ConvertToHealthEventDTO.
                    SetDTOPlannedDoses(dto, eventData);
                }

                dto.Treatment.ProductCode = eventData.Data.TreatmentCode;

                if (eventData.Data.MilkWithholdingPeriod != null)
                {
                    // Uses the same unit choice as ConvertToHealthEventDTO: Day when the flag is
                    // set, Hour otherwise.
                    int milkWithholdingDurationInDays = eventData.Data.MilkWithholdingInDays == true ? (int)TreatmentDurationUnitDTO.Day : (int)TreatmentDurationUnitDTO.Hour;

                    dto.VetRecommendedMilkWithhold = new DurationTypeDTO
                    {
                        Duration = eventData.Data.MilkWithholdingPeriod.Value,
                        UnitOfDuration = milkWithholdingDurationInDays.ToString()
                    };
                }
                else
                {
                    dto.VetRecommendedMilkWithhold = null;
                }

                dto.VetRecommendedMeatWithholdDays = eventData.Data.MeatWithholdingPeriod;

                DateTime? returnToVatDate = eventData.CalculateReturnToVatDate();
                if (returnToVatDate.HasValue)
                {
                    // Marking the value Local keeps ToLocalTime from shifting the wall-clock time.
                    dto.ReturnToVatDate = DateTime.SpecifyKind(returnToVatDate.Value, DateTimeKind.Local).ToLocalTime();
                    dto.ReturnToVatTimeOfDay = dto.ReturnToVatDate.Value.ToString("tt").ToUpper().Replace(".", "");
                }
                else
                {
                    dto.ReturnToVatDate = null;
                    dto.ReturnToVatTimeOfDay = null;
                }
            }
            else
            {
                // Clears all treatment-dependent fields when there is no treatment code.
                dto.Treatment = null;
                dto.VetRecommendedMeatWithholdDays = null;
                dto.VetRecommendedMilkWithhold = null;
                dto.ReturnToVatDate = null;
                dto.ReturnToVatTimeOfDay = null;
            }

            dto.ConditionCode = eventData.Data.DiagnosisCode;
            dto.AffectedBodyPart = new AffectedBodyPartDTO(eventData.Data.IsLFAffected, eventData.Data.IsRFAffected, eventData.Data.IsLRAffected, eventData.Data.IsRRAffected);
            dto.IsComplete = eventData.Data.IsCompleted;
            // The separation date is the event date only when IsSeparated is set.
            dto.Separate = new SeparationDTO() { AnimalSeparated = eventData.Data.IsSeparated, DateAnimalSeparated = !eventData.Data.IsSeparated ? null : eventData.EventDate.ToLocalTime() };

            if (!string.IsNullOrEmpty(eventData.Data.GivenBy))
            {
                dto.GivenBy = eventData.Data.GivenBy;
            }

            return dto;
        }

        /// <summary>
        /// Creates event summary rows for recent activity
        /// </summary>
        /// <returns>List of holdingpen event rows with the data to show</returns>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            // This is a shorter set than EventDataRows, with no quarters, dose dates, separation
            // or given-by rows. Return to vat, milk and meat rows appear only when their values
            // exist, and their labels are shorter.
            List<HoldingPenEventHelper.HoldingPenEventDataRow> dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            string conditionCode = null;
            EnrolledTreatmentDTO treatment = null;
            DurationTypeDTO duration = null;            

            // Diagnosis follows the same rules as EventDataRows: missing or null gives "No
            // diagnosis", and an empty string adds no row.
            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.ConditionCode), out object conditionCodeObject) && conditionCodeObject != null)
            {
                conditionCode = (string)conditionCodeObject;

                StringBuilder currentDiagnosisText = new StringBuilder();

                if (!String.IsNullOrEmpty(conditionCode))
                {
                    DiagnosisType diagnosis = referenceData.DiagnosisTypes.FirstOrDefault(x => x.Code == conditionCode);

                    if (diagnosis != null)
                    {
                        currentDiagnosisText.AppendLine(diagnosis.Description);
                    }

                    dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", diagnosis?.Description ?? "No diagnosis"));
                }
            }
            else
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", "No diagnosis"));
            }

            if (eventData.TryGetValue("Treatment", out object treatmentObject))
            {
                if (treatmentObject != null)
                {
                    treatment = JsonConvert.DeserializeObject<EnrolledTreatmentDTO>(treatmentObject.ToString());
                }
            }

            // Unlike EventDataRows, a missing treatment adds no Treatment row at all.
            if (treatment != null)
            {
                TreatmentType typeOfTreatment = referenceData.TreatmentTypes.FirstOrDefault(x => x.Code == treatment.ProductCode);
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Treatment", typeOfTreatment?.Description ?? ""));

                int numberOfDoses = treatment.Summary != null ? treatment.Summary.AppliedDoseCount : (treatment.PlannedDoses?.Count() ?? 0);
                string doseUnit = "Unknown unit";
                if (Enum.TryParse(treatment.Dose.DoseUnitOfMeasure, out DosageUnits dosageUnit))
                {
                    doseUnit = Enum.GetName(typeof(DosageUnits), dosageUnit);
                }

                StringBuilder dosageSummaryText = new StringBuilder();
                // For 2 doses of 10 the result is "2 x 10 <unit>s", lowercased. One or zero doses
                // keep the singular unit.
                dosageSummaryText.AppendFormat("{0} x {1}", numberOfDoses, numberOfDoses > 1 ? $"{treatment.Dose.AmountPerDose} {doseUnit}s" : $"{treatment.Dose.AmountPerDose} {doseUnit}");
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Dosage", dosageSummaryText.ToString().ToLower()));
            }

            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.ReturnToVatDate), out object returnToVatDateObject))
            {
                if (returnToVatDateObject != null)
                {
                    // The value must be a boxed DateTime for this cast to succeed.
                    DateTime returnToVatDate = (DateTime)returnToVatDateObject;                    
                    dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Return to vat", returnToVatDate.GetDateTheWayEliLikesIt(true)));
                }                
            }

            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.VetRecommendedMilkWithhold), out object milkDurationObject))
            {
                if (milkDurationObject != null)
                {
                    duration = JsonConvert.DeserializeObject<DurationTypeDTO>(milkDurationObject.ToString());

                    if (duration != null)
                    {
                        string milkDurationSummaryText = string.Empty;

                        // The unit text is parsed as JSON, so numeric text maps to the enum member
                        // with that value.
                        TreatmentDurationUnitDTO unitOfDuration = JsonConvert.DeserializeObject<TreatmentDurationUnitDTO>(duration.UnitOfDuration);

                        if (duration.Duration == 1)
                        {
                            milkDurationSummaryText = $"{duration.Duration} {unitOfDuration.ToString().ToLower()}";
                        }
                        else
                        {
                            milkDurationSummaryText = $"{duration.Duration} {unitOfDuration.ToString().ToLower()}s";
                        }

                        dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Milk withholding", milkDurationSummaryText));
                    }
                }
            }

            if (eventData.TryGetValue(nameof(HealthPlanEventDTO.VetRecommendedMeatWithholdDays), out object meatWithholdPeriodObject))
            {
                if (meatWithholdPeriodObject != null)
                {
                    // The integer only chooses between "day" and "days". The printed number is the
                    // original object's text.
                    int meatWithholdPeriodInDays = Convert.ToInt32(meatWithholdPeriodObject);
                    string meatWithholdPeriodDaysSummaryText = string.Empty;

                    if (meatWithholdPeriodInDays == 1)
                    {
                        meatWithholdPeriodDaysSummaryText = $"{meatWithholdPeriodObject} day";
                    }
                    else
                    {
                        meatWithholdPeriodDaysSummaryText = $"{meatWithholdPeriodObject} days";
                    }

                    dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Meat withholding", meatWithholdPeriodDaysSummaryText));
                }
            }

            return dataRows;
        }

        /// <summary>
        /// Using the local doses from the health event, this updates the DTO with the corresponding planned doses      
        /// </summary>
        private static void SetDTOPlannedDoses(HealthPlanEventDTO dto, HealthEvent healthEvent)
        {
            // Rebuilds the DTO's planned doses from the event's local dose times. Each call
            // assigns fresh Guids, so dose ids do not carry over between calls.
            List<DateTime> doseTimes = healthEvent.GetPlannedDoseTimes();

            // Clearing first stops doses left from the JSON from mixing with the rebuilt ones.
            if (dto.Treatment.PlannedDoses.Any())
            {
                dto.Treatment.PlannedDoses.Clear();
            }

            if (doseTimes.Count > 0)
            {
                foreach (var doseTime in doseTimes)
                {
                    dto.Treatment.PlannedDoses.Add(new HealthPlanEventPlannedDoseDTO()
                    {
                        DateTime = doseTime.ToLocalTime(),
                        PlannedDoseId = Guid.NewGuid()
                    });
                }
            }

            // Should only ever have one dose that is marked given as previously no frequency was going to be allow a user to administer nore than one dose
            if (healthEvent.Data.FirstDoseGiven.HasValue)
            {
                // Administered doses are marked only when FirstDoseGiven is explicitly true. Null
                // and false both leave every dose unadministered.
                if (healthEvent.Data.FirstDoseGiven.Value)
                {
                    var administeredDoses = healthEvent.GetAdministeredPlannedDoses();

                    foreach (var givenDose in administeredDoses)
                    {                        
                        // Matching is by exact local DateTime. Both sides pass through
                        // ToLocalTime, and an administered time with no equal planned time marks
                        // nothing.
                        var planned = dto.Treatment.PlannedDoses.Where(x => x.DateTime.Value == givenDose.ToLocalTime()).FirstOrDefault();

                        if (planned != null)
                        {
                            // The administered date is set to the planned time, not to a
                            // separately recorded time, and the source is tagged "Mobile".
                            planned.DateAdministered = planned.DateTime;
                            planned.Source = "Mobile";                         
                        }
                    }
                }
            }            
        }
    }
}
