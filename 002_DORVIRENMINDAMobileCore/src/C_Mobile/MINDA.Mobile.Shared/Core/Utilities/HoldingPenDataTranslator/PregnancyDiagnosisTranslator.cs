/*
 * Turns pregnancy-diagnosis events for the holding pen into display text, and turns a typed DTO
 * back into stored JSON. Summary, EventDataRows and RecentActivityDataRows all read a loosely
 * typed dictionary keyed by property name. They act only when its "PregnancyStatus" value parses
 * as a PDDiagnosisDTO. The two row builders share the same Pregnant-only branch for duration and
 * calf count, but EventDataRows adds empty-valued rows for several missing fields that
 * RecentActivityDataRows leaves out. SerializePregnancyDiagnosisEventData works the other way,
 * copying a PregnancyDiagnosisEventDTO into a PregnancyDiagnosisEventData and returning it as
 * JSON.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class PregnancyDiagnosisTranslator
    {
        /// <summary>
        /// Returns the diagnosis description for a one-line summary. A missing, null or unparseable
        /// status gives an empty string instead of an exception.
        /// </summary>
        public static string Summary(Dictionary<string, object> eventData)
        {
            // The status is read through ToString, so Enum.TryParse accepts either a stored member
            // name or a numeric value.
            if (eventData.TryGetValue("PregnancyStatus", out object? pregnancyStatus)
                 && pregnancyStatus != null && Enum.TryParse(pregnancyStatus.ToString(), out PDDiagnosisDTO pdStatus))
            {
                return pdStatus.Description();
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the label/value rows for the event detail view. An event whose status does not
        /// parse returns an empty list. Otherwise the Diagnosis row always comes first and the
        /// Assessor row always comes last.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var returnData = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            if (eventData.TryGetValue("PregnancyStatus", out object? pregnancyStatus)
                 && pregnancyStatus != null && Enum.TryParse(pregnancyStatus.ToString(), out PDDiagnosisDTO pdStatus))
            {
                returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", pdStatus.Description()));

                // Duration and calf count apply only to a Pregnant diagnosis. Other outcomes go
                // straight from Diagnosis to Assessor.
                if (pdStatus == PDDiagnosisDTO.Pregnant)
                {
                    if (eventData.TryGetValue("PregnancyDuration", out object? durationObj) && durationObj != null)
                    {
                        // PregnancyDuration is stored as a JSON string, so it is parsed again into
                        // a dictionary keyed by "Unit" and "Value".
                        var durationJsonString = durationObj.ToString();
                        var durationInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(durationJsonString);

                        // Both keys must be present and non-null. For example, Value 8 with a
                        // parsed unit gives "8 " followed by that unit's mid-sentence description.
                        // If either key is missing, no Duration row is added at all, whereas a
                        // missing PregnancyDuration key adds an empty one.
                        if (durationInfo.TryGetValue("Unit", out object unitObj)
                            && unitObj != null
                            && durationInfo.TryGetValue("Value", out object valObj)
                            && valObj != null)
                        {
                            var unitEnum = Enum.TryParse(unitObj.ToString(), out PregnancyDurationUnit unit);
                            var summaryUnit = unit.DescriptionMiddleOfSentenceCase();
                            var duration = $"{valObj} {summaryUnit}";

                            returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Duration", duration));
                        }
                    }
                    else
                    {
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Duration", ""));
                    }

                    if (eventData.TryGetValue("NumberOfFoetusObserved", out object? foetuses) && foetuses != null)
                    {
                        var strVal = foetuses.ToString();
                        
                        // Some of the options have integer values so we check to see if it's an integer.
                        // We'll just add the strVal here.
                        if (strVal is "1" or "2" or "3" or "4") 
                        {
                            // Only the strings "1" to "4" are shown verbatim. Any other text,
                            // including "0" or "5", goes through the NumberOfFoetusObserved parse
                            // below.
                            returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Number of calves", foetuses.ToString()));
                        }
                        else
                        {
                            // Enum.TryParse accepts either a member name or a number here. It is
                            // the parsed member's name that is displayed.
                            var title = Enum.TryParse(foetuses.ToString(), out NumberOfFoetusObserved numberOfFoetusObserved);

                            string numberOfFoeti;
                            // The "Multiple" member gets a suffix, giving "Multiple foeti
                            // observed" before HumanReadableString is applied. Every other member
                            // is formatted from its bare name.
                            if (numberOfFoetusObserved.ToString() == "Multiple")
                            {
                                numberOfFoeti = $"{numberOfFoetusObserved} foeti observed";
                            }
                            else
                            {
                                numberOfFoeti = $"{numberOfFoetusObserved}";
                            }

                            returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Number of calves", numberOfFoeti.HumanReadableString()));
                        }
                    }
                    else
                    {
                        returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Number of calves", ""));
                    }

                }

                // Assessor is added for every parsed diagnosis, not only Pregnant, using the
                // participant code as stored.
                if (eventData.TryGetValue("AssessorPtptCode", out object? assessor) && assessor != null)
                {

                    returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Assessor", assessor.ToString()));
                }
                else
                {
                    returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Assessor", ""));
                }
            }

            return returnData;
        }

        /// <summary>
        /// Copies a typed PregnancyDiagnosisEventDTO into the PregnancyDiagnosisEventData shape and
        /// serializes it with Json.NET. Age, unit and foetal count are set only for a Pregnant
        /// diagnosis. For any other diagnosis they keep the values of a newly constructed
        /// PregnancyDiagnosisEventData.
        /// </summary>
        public static string SerializePregnancyDiagnosisEventData(PregnancyDiagnosisEventDTO eventData, EventSummaryReferenceData referenceData)
        {
            var pregnancyDiagnosisEventData = new PregnancyDiagnosisEventData();

            // PregnancyStatus is cast straight to PDDiagnosisDTO, so its numeric value must line
            // up with that enum. MapDTODiagnosisToDiagnosis then converts it to the domain
            // diagnosis.
            var pregnancyDiagnosis = (PDDiagnosisDTO)eventData.PregnancyStatus;

            pregnancyDiagnosisEventData.Diagnosis = PregnancyDiagnosisEventDTO.MapDTODiagnosisToDiagnosis(pregnancyDiagnosis);

            if (pregnancyDiagnosis == PDDiagnosisDTO.Pregnant)
            {
                if (eventData.PregnancyDuration != null)
                {
                    // Value and Unit are copied together. Unit is converted to
                    // PregnancyDiagnosisInterval by numeric value, so the two enums must share
                    // numbering.
                    pregnancyDiagnosisEventData.Age = eventData.PregnancyDuration.Value;
                    pregnancyDiagnosisEventData.AgeUnit = (PregnancyDiagnosisInterval?)eventData.PregnancyDuration.Unit;
                }

                // The is-pattern checks that the nullable count has a value and unwraps it. For
                // example, 0 becomes UnableToDetermine, 3 is cast to the
                // PregnancyDiagnosisFoetalCount member with value 3, and 6 or a negative number
                // sets the count to null.
                if (eventData.NumberOfFoetusObserved is int intVal)
                {
                    switch (intVal)
                    {
                        case 0:
                            pregnancyDiagnosisEventData.FoetalCount = PregnancyDiagnosisFoetalCount.UnableToDetermine;
                            break;
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            pregnancyDiagnosisEventData.FoetalCount = (PregnancyDiagnosisFoetalCount?)eventData.NumberOfFoetusObserved.Value;
                            break;
                        default:
                            pregnancyDiagnosisEventData.FoetalCount = null;
                            break;
                    }
                }
                else
                {
                    pregnancyDiagnosisEventData.FoetalCount = null;
                }
            }


            // Assessor is assigned only when present, so a null code leaves the property at its
            // initial value.
            if (eventData.AssessorPtptCode != null)
            {
                pregnancyDiagnosisEventData.Assessor = eventData.AssessorPtptCode;
            }

            return JsonConvert.SerializeObject(pregnancyDiagnosisEventData);
        }

        /// <summary>
        /// Uses the same parsing as EventDataRows but for the recent-activity list. Rows are added
        /// only when their data is present, so a missing duration, calf count or assessor produces
        /// no placeholder row.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var returnData = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
            if (eventData.TryGetValue("PregnancyStatus", out object? pregnancyStatus)
                 && pregnancyStatus != null && Enum.TryParse(pregnancyStatus.ToString(), out PDDiagnosisDTO pdStatus))
            {
                returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Diagnosis", pdStatus.Description()));

                if (pdStatus == PDDiagnosisDTO.Pregnant)
                {
                    if (eventData.TryGetValue("PregnancyDuration", out object? durationObj) && durationObj != null)
                    {
                        var durationJsonString = durationObj.ToString();
                        // The duration JSON is handled as in EventDataRows: a missing Unit or
                        // Value drops the Duration row.
                        var durationInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(durationJsonString);

                        if (durationInfo.TryGetValue("Unit", out object unitObj)
                            && unitObj != null
                            && durationInfo.TryGetValue("Value", out object valObj)
                            && valObj != null)
                        {
                            var unitEnum = Enum.TryParse(unitObj.ToString(), out PregnancyDurationUnit unit);
                            var summaryUnit = unit.DescriptionMiddleOfSentenceCase();
                            var duration = $"{valObj} {summaryUnit}";

                            returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Duration", duration));
                        }
                    }

                    if (eventData.TryGetValue("NumberOfFoetusObserved", out object? foetuses) && foetuses != null)
                    {
                        var strVal = foetuses.ToString();

                        // Some of the options have integer values so we check to see if it's an integer.
                        // We'll just add the strVal here.
                        if (strVal is "1" or "2" or "3" or "4")
                        {
                            returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Number of calves", foetuses.ToString()));
                        }
                        else
                        {
                            var title = Enum.TryParse(foetuses.ToString(), out NumberOfFoetusObserved numberOfFoetusObserved);

                            string numberOfFoeti;
                            if (numberOfFoetusObserved.ToString() == "Multiple")
                            {
                                numberOfFoeti = $"{numberOfFoetusObserved} foeti observed";
                            }
                            else
                            {
                                numberOfFoeti = $"{numberOfFoetusObserved}";
                            }

                            returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Number of calves", numberOfFoeti.HumanReadableString()));
                        }
                    }

                }


                // Assessor appears for any parsed diagnosis, but only when a code is present.
                if (eventData.TryGetValue("AssessorPtptCode", out object? assessor) && assessor != null)
                {

                    returnData.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Assessor", assessor.ToString()));
                }
            }

            return returnData;
        }
    }
}
