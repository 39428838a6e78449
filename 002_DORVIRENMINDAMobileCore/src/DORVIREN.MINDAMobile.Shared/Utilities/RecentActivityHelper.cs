/*
 * Turns recent-activity and holding-pen event records into display pieces: a landing-page type
 * from an event type name, an animal identifier, a title, detail rows and an event date. Event
 * payloads are JSON strings, and each method parses the fields it needs into a string-to-object
 * dictionary afresh, so no parsed state is shared between calls. Most identifier lookups go
 * through ParseAnimalKey and then the IoC-resolved DataContext to fetch the animal's ids.
 * NAIT-only events instead take the Eid straight from the payload. Detail rows are delegated to
 * the HoldingPenDataTranslator translator that matches the landing-page type, with the
 * EventSummaryReferenceData passed through.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public static class RecentActivityHelper
    {
        /// <summary>
        /// Matching is exact and case-sensitive. Both the natural mating event name and the
        /// observed natural mating activity name map to NaturalMating. Any other string, including
        /// null, is logged and gives Unknown instead of throwing.
        /// </summary>
        public static RecentActivityLandingPageType MapEventType(string eventTypeName)
        {
            switch (eventTypeName)
            {
                case "ITOperations.Treatment.AddDoseEvent":
                    return RecentActivityLandingPageType.AddDose;
                case "ITOperations.AnimalIdentity.AssignEid":
                    return RecentActivityLandingPageType.AssignEid;
                case "ITOperations.Condition.BodyConditionScoreEvent":
                    return RecentActivityLandingPageType.BodyConditionScore;
                case "ITOperations.Calving.CalvingEvent":
                    return RecentActivityLandingPageType.Calving;
                case "ITOperations.Treatment.CompleteHealthRecordEvent":
                    return RecentActivityLandingPageType.CompleteHealthPlan;
                case "ITOperations.Mating.DiyMatingEvent":
                    return RecentActivityLandingPageType.DIYMating;
                case "ITOperations.MilkProduction.DryOffEvent":
                    return RecentActivityLandingPageType.DryOff;
                case "ITOperations.Treatment.GiveDoseEvent":
                    return RecentActivityLandingPageType.GiveDose;
                case "ITOperations.AnimalSet.SetMoveEvent":
                    return RecentActivityLandingPageType.GroupMove;
                case "ITOperations.Treatment.HealthRecordEvent":
                    return RecentActivityLandingPageType.HealthRecord;
                case "ITOperations.Mating.HeatEvent":
                    return RecentActivityLandingPageType.Heat;
                case "ITOperations.Condition.LiveWeightEvent":
                    return RecentActivityLandingPageType.Liveweight;
                case "ITOperations.Treatment.ModifyHealthRecordEvent":
                    return RecentActivityLandingPageType.ModifyHealthRecord;
                case "ITOperations.AnimalCompliance.NaitMovementEvent":
                    return RecentActivityLandingPageType.NaitMovement;
                case "EventProcessing.NameEvent":
                    return RecentActivityLandingPageType.Name;
                case "ITOperations.Mating.NaturalMatingEvent":
                case "Activity.ObservedNaturalMating":
                    return RecentActivityLandingPageType.NaturalMating;
                case "ITOperations.Mating.PregnancyDiagnosisEvent":
                    return RecentActivityLandingPageType.PregnancyDiagnosis;
                case "ITOperations.AnimalGroupMembership.PurchaseEvent":
                    return RecentActivityLandingPageType.Purchase;
                case "ITOperations.AnimalGroupMembership.RemoveAnimalEvent":
                    return RecentActivityLandingPageType.Removal;
                case "ITOperations.AnimalIdentity.TagEvent":
                    return RecentActivityLandingPageType.Tag;
                case "ITOperations.AnimalCompliance.NaitOnlyRegistrationEvent":
                    return RecentActivityLandingPageType.NaitOnlyRegister;
                case "ITOperations.AnimalCompliance.NaitOnlyRemovalEvent":
                    return RecentActivityLandingPageType.NaitOnlyRemoval;
                case "ITOperations.AnimalCompliance.NaitOnlyFeederCalfEvent":
                    return RecentActivityLandingPageType.NaitOnlyFeederCalf;
                case "Activity.StartRunWithBull":
                    return RecentActivityLandingPageType.StartRunWithBull;
                case "Activity.EndRunWithBull":
                    return RecentActivityLandingPageType.EndRunWithBull;
                default:
                    LogHelper.Error("HoldingPenEventHelper", "Unexpected event type string in downloaded Holding Pen Event: " +
                                                             eventTypeName);
                    return RecentActivityLandingPageType.Unknown;
            }
        }

        /// <summary>
        /// Returns the payload's AnimalKey as an int, or -1 when the field is absent or null, or
        /// when its text does not parse as a 32-bit integer. For example, a key of 12.5 or one
        /// above int.MaxValue gives -1. Callers treat -1 as having no animal, so a real key of -1
        /// cannot be told apart from a missing one.
        /// </summary>
        public static int ParseAnimalKey(string recentActivityData)
        {
            var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(recentActivityData);
            // The payload must be a JSON object; TryGetValue is only reached when
            // DeserializeObject returns a dictionary.
            if (eventData.TryGetValue("AnimalKey", out var animalKey) && animalKey != null)
            {
                if (Int32.TryParse(animalKey.ToString(), out var animalKeyValue))
                {
                    return animalKeyValue;
                }
            }

            return -1;
        }

        /// <summary>
        /// Looks the animal up by key within the given animal group. Returns its primary
        /// identifier, falling back to the secondary one only when the primary is null (an empty
        /// primary is returned as is). Returns an empty string when there is no usable key or no
        /// animal is found.
        /// </summary>
        private static string GetAnimalIdentifier(string recentActivityData, string animalGroupBpNumber)
        {
            var animalKey = ParseAnimalKey(recentActivityData);
            if (animalKey != -1)
            {
                var animalWithIds = IoC.Get<DataContext>().Animals.GetAnimalWithIdsByAnimalKey(animalKey, animalGroupBpNumber);
                if (animalWithIds != null)
                {
                    return animalWithIds.PrimaryIdentifier ?? animalWithIds.SecondaryIdentifier;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The three NAIT-only types never touch the database. They return the payload's Eid as
        /// text, or an empty string when it is absent or null. Every other type goes to the
        /// key-based lookup.
        /// </summary>
        public static string GetAnimalIdentifier(string recentActivityData, string animalGroupBpNumber, RecentActivityLandingPageType activityLandingPageType)
        {
            if (activityLandingPageType == RecentActivityLandingPageType.NaitOnlyRegister ||
                activityLandingPageType == RecentActivityLandingPageType.NaitOnlyRemoval ||
                activityLandingPageType == RecentActivityLandingPageType.NaitOnlyFeederCalf)
            {
                var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(recentActivityData);

                if (eventData.TryGetValue("Eid", out var eid) && eid != null)
                {
                    return eid.ToString();
                }

                return string.Empty;
            }

            return GetAnimalIdentifier(recentActivityData, animalGroupBpNumber);
        }

        /// <summary>
        /// Only Purchase has a fallback identifier, read from the payload; every other type gives
        /// an empty string.
        /// </summary>
        public static string GetMissingAnimalIdentifier(RecentActivityData recentActivityData, RecentActivityLandingPageType activityLandingPageType)
        {
            switch (activityLandingPageType)
            {
                case RecentActivityLandingPageType.Purchase:
                    return GetPurchaseAnimalIdentifier(recentActivityData, activityLandingPageType);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Works out the identifier for Tag and Purchase holding-pen events, preferring history
        /// over the current animal record. Any other type, or a Tag or Purchase event that finds
        /// nothing below, ends in the general lookup at the bottom.
        /// </summary>
        public static string GetTagOrPurchaseAnimalIdentifier(HoldingPenEvent holdingPenEvent, RecentActivityLandingPageType activityLandingPageType)
        {
            if (activityLandingPageType == RecentActivityLandingPageType.Tag ||
                activityLandingPageType == RecentActivityLandingPageType.Purchase)
            {
                var historicalManagementNumbers = holdingPenEvent.HistoricalManagementNumbers;
                // The null-conditional Count makes a null list compare as false. A list with
                // exactly one entry also skips the window search, as does any Purchase event.
                if (historicalManagementNumbers?.Count > 1 && activityLandingPageType == RecentActivityLandingPageType.Tag)
                {
                    foreach (var historicalManagementNumber in historicalManagementNumbers)
                    {
                        // An entry with no end time is treated as open until the current UTC time.
                        var endTime = historicalManagementNumber.EndTime.HasValue
                            ? historicalManagementNumber.EndTime.Value.ToLocalTime()
                            : DateTime.UtcNow;

                        //historicalManagementNumber.StartTime is in UTC and must be converted to local time as holdingPenEvent.Date 
                        //is in local time if its the first download of this data
                        if (historicalManagementNumber.StartTime.ToLocalTime() <= holdingPenEvent.Date &&
                            endTime > holdingPenEvent.Date)
                        {
                            return historicalManagementNumber.Value.ToString();
                        }
                    }
                }

                // Reached when no historical window matched. The animal's current ids are then
                // looked up by the key in the payload.
                var animalKey = ParseAnimalKey(holdingPenEvent.EventData);
                if (animalKey != -1)
                {
                    var animalWithIds = IoC.Get<DataContext>().Animals.GetAnimalWithIdsByAnimalKey(animalKey, holdingPenEvent.AnimalGroupBpNumber);
                    if (animalWithIds != null)
                    {
                        // If the event has no historical list, the primary identifier is used,
                        // falling back to secondary. If it has a list at all, even an empty or
                        // unmatched one, only the secondary identifier is returned.
                        return historicalManagementNumbers == null
                            ? animalWithIds.PrimaryIdentifier ?? animalWithIds.SecondaryIdentifier
                            : animalWithIds.SecondaryIdentifier;
                    }
                    else
                    {
                        // A Purchase whose key finds no animal returns the payload BirthId in
                        // herd-year-sequence form, which may be empty. A Tag in the same case
                        // falls through to the general lookup.
                        if (activityLandingPageType == RecentActivityLandingPageType.Purchase)
                        {
                            var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(holdingPenEvent.EventData);
                            return GetBirthIdFromEventData(eventData);
                        }
                    }
                }
            }

            // For Tag and Purchase this repeats the key parse and lookup already done above, so it
            // mainly serves events with no usable key and all other types.
            return GetAnimalIdentifier(holdingPenEvent.EventData, holdingPenEvent.AnimalGroupBpNumber, activityLandingPageType);
        }

        /// <summary>
        /// For Purchase, a present BirthId wins even when it lacks a part: the result is then empty
        /// and ManagementNumber is not tried. ManagementNumber is used only when BirthId is absent
        /// or null.
        /// </summary>
        public static string GetPurchaseAnimalIdentifier(RecentActivityData recentActivityData, RecentActivityLandingPageType activityLandingPageType)
        {
            if (activityLandingPageType == RecentActivityLandingPageType.Purchase)
            {
                var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(recentActivityData.EventData);
                if (eventData.TryGetValue("BirthId", out var birthId) && birthId != null)
                {
                    return GetBirthIdFromEventData(eventData);
                }
                else if (eventData.TryGetValue("ManagementNumber", out var managementNumber) && managementNumber != null)
                {
                    return managementNumber.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// BirthId is a nested JSON object. Serialising it and reading it back as a string
        /// dictionary yields Herd, Year and Sequence as text. For example, Herd 123, Year 2019 and
        /// Sequence 45 give "123-19-45". A Year shorter than two characters makes Substring throw.
        /// A missing or null part gives an empty string.
        /// </summary>
        private static string GetBirthIdFromEventData(Dictionary<string, object> eventData)
        {
            if (eventData.TryGetValue("BirthId", out var birthId) && birthId != null)
            {
                var birthIdParts = JsonConvert.DeserializeObject<Dictionary<string, string>>(JsonConvert.SerializeObject(birthId));
                if (birthIdParts.TryGetValue("Herd", out var herd) && herd != null && birthIdParts.TryGetValue("Year", out var year) && year != null &&
                    birthIdParts.TryGetValue("Sequence", out var sequence) && sequence != null)
                {
                    return herd + "-" + year.Substring(year.Length - 2) + "-" + sequence;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Three types get fixed titles. Removal uses the removal translator's summary of the
        /// payload. Every other type, including Unknown, uses the enum's Description().
        /// </summary>
        public static string GetEventDetailTitle(RecentActivityData model)
        {
            switch (model.ActivityType)
            {
                case RecentActivityLandingPageType.PregnancyDiagnosis:
                    return "Pregnancy";
                case RecentActivityLandingPageType.ModifyHealthRecord:
                    return "Modify health";
                case RecentActivityLandingPageType.CompleteHealthPlan:
                    return "Complete health";
                case RecentActivityLandingPageType.NaturalMating:
                    {
                        var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(model.EventData);
                        // The MatingType value's text is parsed as JSON into the mating type enum,
                        // and its description becomes the title. When the field is absent or null,
                        // control leaves the block and the generic observed-mating title is used.
                        if (eventData.TryGetValue("MatingType", out var matingType) && matingType != null)
                        {
                            return JsonConvert.DeserializeObject<RunWithBullMatingEventMatingType>(matingType.ToString()).Description();
                        }
                    }
                    return "Observed mating";
                case RecentActivityLandingPageType.Removal:
                    return HoldingPenDataTranslator.RemovalTranslator.Summary(
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(model.EventData));
            }
            return model.ActivityType.Description();
        }

        /// <summary>
        /// The translator is chosen from the activityType argument, not from
        /// recentActivityData.ActivityType. Types with no case, such as Heat, GroupMove and
        /// Unknown, get an empty list.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> GetRecentActivityDataRows(
            RecentActivityData recentActivityData, RecentActivityLandingPageType activityType, EventSummaryReferenceData referenceData)
        {
            // Parsing happens outside the try, so a malformed payload throws to the caller rather
            // than being logged.
            var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(recentActivityData.EventData);

            try
            {
                switch (activityType)
                {
                    case RecentActivityLandingPageType.AssignEid:
                        return HoldingPenDataTranslator.AssignEidTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.Calving:
                        return HoldingPenDataTranslator.CalvingTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.BodyConditionScore:
                        return HoldingPenDataTranslator.BodyConditionScoreTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.DIYMating:
                        return HoldingPenDataTranslator.DIYMatingTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.DryOff:
                        return HoldingPenDataTranslator.DryOffTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.Name:
                        return HoldingPenDataTranslator.NameTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.Liveweight:
                        return HoldingPenDataTranslator.LiveweightTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.NaitMovement:
                        return HoldingPenDataTranslator.NaitMovementTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.NaturalMating:
                        // Natural mating and both run-with-bull types share one translator; the
                        // last argument is false only for natural mating.
                        return HoldingPenDataTranslator.NaturalMatingTranslator.RecentActivityDataRows(eventData, referenceData, false);
                    case RecentActivityLandingPageType.StartRunWithBull:
                    case RecentActivityLandingPageType.EndRunWithBull:
                        return HoldingPenDataTranslator.NaturalMatingTranslator.RecentActivityDataRows(eventData, referenceData, true);
                    case RecentActivityLandingPageType.PregnancyDiagnosis:
                        return HoldingPenDataTranslator.PregnancyDiagnosisTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.Purchase:
                        return HoldingPenDataTranslator.PurchaseTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.Removal:
                        return HoldingPenDataTranslator.RemovalTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.Tag:
                        return HoldingPenDataTranslator.TagTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.HealthRecord:
                    case RecentActivityLandingPageType.ModifyHealthRecord:
                        return HoldingPenDataTranslator.HealthRecordTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.AddDose:
                    case RecentActivityLandingPageType.GiveDose:
                        // The dose and complete-health-plan translators also get a DataContext
                        // from IoC, unlike the others.
                        return HoldingPenDataTranslator.DoseTranslator.RecentActivityDataRows(eventData, referenceData, IoC.Get<DataContext>());
                    case RecentActivityLandingPageType.CompleteHealthPlan:
                        return HoldingPenDataTranslator.CompleteHealthPlanTranslator.RecentActivityDataRows(eventData, referenceData, IoC.Get<DataContext>());
                    case RecentActivityLandingPageType.NaitOnlyRegister:
                        return HoldingPenDataTranslator.NaitOnlyRegistrationTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.NaitOnlyRemoval:
                        return HoldingPenDataTranslator.NaitOnlyRemovalTranslator.RecentActivityDataRows(eventData, referenceData);
                    case RecentActivityLandingPageType.NaitOnlyFeederCalf:
                        return HoldingPenDataTranslator.NaitOnlyFeederCalfTranslator.RecentActivityDataRows(eventData, referenceData);
                }
            }
            catch (Exception e)
            {
                // Any translator exception is logged here and turned into the empty list returned
                // below. The message names the record's own ActivityType, which can differ from
                // the type that chose the translator.
                LogHelper.Error("Failed to get event detail rows for event type " + recentActivityData.ActivityType, e);
            }

            return new List<HoldingPenEventHelper.HoldingPenEventDataRow>();
        }

        /// <summary>
        /// Returns only the date part (time 00:00) of a payload field, or null when the field is
        /// absent, null or unparseable. The two NAIT-only birth types read BirthDate; every other
        /// type reads Date.
        /// </summary>
        public static DateTime? GetEventDate(RecentActivityData recentActivityEvent)
        {
            if (recentActivityEvent.ActivityType == RecentActivityLandingPageType.NaitOnlyRegister)
            {
                var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(recentActivityEvent.EventData);
                if (eventData.TryGetValue("BirthDate", out var date) && date != null)
                {
                    if (DateTime.TryParse(date.ToString(), out var eventDate))
                    {
                        // Only NAIT-only registration converts to local time before truncating. A
                        // UTC birth time late in the evening can therefore land on the next
                        // calendar day in a zone ahead of UTC.
                        var tempDate = eventDate.ToLocalTime();
                        return tempDate.Date;
                    }
                }
                return null;
            }

            if (recentActivityEvent.ActivityType == RecentActivityLandingPageType.NaitOnlyFeederCalf)
            {
                var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(recentActivityEvent.EventData);
                if (eventData.TryGetValue("BirthDate", out var date) && date != null)
                {
                    if (DateTime.TryParse(date.ToString(), out var eventDate))
                    {
                        // Feeder calf birth dates are truncated as parsed, with no conversion to
                        // local time.
                        return eventDate.Date;
                    }
                }
                return null;
            }

            {
                // Every type other than the two NAIT-only birth types reads Date and truncates it
                // without a time zone conversion.
                var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(recentActivityEvent.EventData);
                if (eventData.TryGetValue("Date", out var date) && date != null)
                {
                    if (DateTime.TryParse(date.ToString(), out var eventDate))
                    {
                        return eventDate.Date;
                    }
                }
                return null;
            }
        }
    }
}
