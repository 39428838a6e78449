/*
 * Turns downloaded Holding Pen events into what the mobile screens show: an event type, a landing
 * page type, an animal ID, titles, a one-line summary, detail rows and a date. The service's event
 * type string is mapped to a HoldingPenEventType enum, and most other methods switch on that enum.
 * Where content depends on the event's payload, the EventData JSON text is deserialized into a
 * string-to-object dictionary and handed to the matching per-type translator in
 * HoldingPenDataTranslator. Summary and detail-row building log failures and fall back to an empty
 * result. A nested row struct and comparer support sorting detail rows by their date-like values.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    /// <summary>
    /// Stateless helper, so its methods can be called in any order. Each call works only on the
    /// event and lists passed in.
    /// </summary>
    public static class HoldingPenEventHelper
    {
        /// <summary>
        /// Map the string of an event type to its enumerator value
        /// </summary>
        public static HoldingPenEventType MapEventType(string eventTypeName)
        {
            /*
            Holding Pen Event Type strings 
            (as pulled down from service) follow this convention:

                "AssemblyName" + "." + "Namespace" + "." + "Class"
            */

            switch (eventTypeName)
            {
                // Matching is exact and case-sensitive on the full string. A type string that
                // differs in any character, including its prefix, falls to the default case.
                case "ITOperations.Treatment.AddDoseEvent":
                    return HoldingPenEventType.AddDose;
                case "ITOperations.AnimalIdentity.AssignEid":
                    return HoldingPenEventType.AssignEid;
                case "ITOperations.Condition.BodyConditionScoreEvent":
                    return HoldingPenEventType.BodyConditionScore;
                case "ITOperations.Calving.CalvingEvent":
                    return HoldingPenEventType.Calving;
                case "ITOperations.Treatment.CompleteHealthRecordEvent":
                    return HoldingPenEventType.CompleteHealthPlan;
                case "ITOperations.Mating.DiyMatingEvent":
                    return HoldingPenEventType.DIYMating;
                case "ITOperations.MilkProduction.DryOffEvent":
                    return HoldingPenEventType.DryOff;
                case "ITOperations.Treatment.GiveDoseEvent":
                    return HoldingPenEventType.GiveDose;
                case "ITOperations.AnimalSet.SetMoveEvent":
                    return HoldingPenEventType.GroupMove;
                case "ITOperations.Treatment.HealthRecordEvent":
                    return HoldingPenEventType.HealthRecord;
                case "ITOperations.Mating.HeatEvent":
                    return HoldingPenEventType.Heat;
                case "ITOperations.Condition.LiveWeightEvent":
                    return HoldingPenEventType.Liveweight;
                case "ITOperations.Treatment.ModifyHealthRecordEvent":
                    return HoldingPenEventType.ModifyHealthRecord;
                case "ITOperations.AnimalCompliance.NaitMovementEvent":
                    return HoldingPenEventType.NaitMovement;
                // Unlike every other entry, this type string has an "EventProcessing" prefix
                // instead of "ITOperations". It must be matched exactly as written.
                case "EventProcessing.NameEvent":
                    return HoldingPenEventType.Name;
                case "ITOperations.Mating.NaturalMatingEvent":
                    return HoldingPenEventType.NaturalMating;
                case "ITOperations.Mating.PregnancyDiagnosisEvent":
                    return HoldingPenEventType.PregnancyDiagnosis;
                case "ITOperations.AnimalGroupMembership.PurchaseEvent":
                    return HoldingPenEventType.Purchase;
                case "ITOperations.AnimalGroupMembership.RemoveAnimalEvent":
                    return HoldingPenEventType.Removal;
                case "ITOperations.AnimalIdentity.TagEvent":
                    return HoldingPenEventType.Tag;
                case "ITOperations.AnimalCompliance.NaitOnlyRegistrationEvent":
                    return HoldingPenEventType.NaitOnlyRegister;
                case "ITOperations.AnimalCompliance.NaitOnlyRemovalEvent":
                    return HoldingPenEventType.NaitOnlyRemoval;
                case "ITOperations.AnimalCompliance.NaitOnlyFeederCalfEvent":
                    return HoldingPenEventType.NaitOnlyFeederCalf;
                default:
                    // Unrecognised strings, including null (which a string switch sends to
                    // default), are logged and mapped to Unknown. No exception is thrown, so
                    // callers always receive an enum value.
                    LogHelper.Error(
                        nameof(HoldingPenEventHelper), 
                        $"Unexpected event type string in downloaded Holding Pen Event: {eventTypeName}");
                    return HoldingPenEventType.Unknown;
            }
        }

        /// <summary>
        /// Returns the ID text to show plus a SummaryString kind. Purchase events read the ID from
        /// their own payload and never consult the animal list. All other events look up the animal
        /// by AnimalKey. Unknown means no animal or no purchase ID was found, while NoId means the
        /// animal was found but has no identifier.
        /// </summary>
        public static (string, SummaryString) GetAnimalSummary(HoldingPenEventModel ev, List<AnimalWithIds> animals)
        {
            if(ev.EventType == HoldingPenEventType.Purchase)
            {
                // Return the Birth Id if the event data holds one, otherwise the EID
                var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(ev.EventData);
                // BirthId is checked before EId, so a purchase carrying both shows the birth ID.
                // Key lookup uses the dictionary's default case-sensitive comparer, so "EId" must
                // have exactly that casing. A JSON null value deserializes to a null object and is
                // treated as absent.
                if (eventData.TryGetValue("BirthId", out var rawBirthId) && rawBirthId is not null)
                {
                    // The nested BirthId value comes back from the first deserialization as a JSON
                    // object. Its text is re-parsed into BirthIdDTO so Herd, Year and Sequence can
                    // be passed to DomainHelper.BirthId.
                    var birthId = JsonConvert.DeserializeObject<BirthIdDTO>(rawBirthId.ToString());
                    return (DomainHelper.BirthId(birthId.Herd, birthId.Year, birthId.Sequence), 
                        SummaryString.HasId);
                }
                else if (eventData.TryGetValue("EId", out var rawEid) && rawEid is not null)
                {
                    return (rawEid.ToString(), SummaryString.HasId);
                }
                else
                {
                    // A purchase with neither ID yields Unknown. It does not fall back to the
                    // animal list below.
                    return (null, SummaryString.Unknown);
                }
            }


            // If several animals share the key, the first one in list order is used.
            var animal = animals.FirstOrDefault(x => x.AnimalKey == ev.AnimalKey);
            if (animal == null)
            {
                return (null, SummaryString.Unknown);
            }

            // Only null counts as missing, so an empty-string primary identifier is still returned
            // and the secondary is not tried.
            if (animal.PrimaryIdentifier != null)
            {
                return (animal.PrimaryIdentifier, SummaryString.HasId);
            }

            if (animal.SecondaryIdentifier != null)
            {
                return (animal.SecondaryIdentifier, SummaryString.HasId);
            }

            return (null, SummaryString.NoId);
        }


        /// <summary>
        /// Picks the landing page for a downloaded event. Natural matings that carry a mating type
        /// go to the run-with-bull page, and every other type is converted straight from its event
        /// type.
        /// </summary>
        public static HoldingPenLandingPageType MapEventLandingPageType(HoldingPenEventDTO dto)
        {
            var eventType = MapEventType(dto.EventType);

            // If it's a natural mating, might be run with bull which uses a different landing page
            if(eventType == HoldingPenEventType.NaturalMating && 
                (dto.EventData as JObject).TryGetValue("MatingType", out var mating) && 
                mating is not null && mating.Type != JTokenType.Null)
            {
                return HoldingPenLandingPageType.RunWithBull;
            }

            // An enum-to-enum cast converts by underlying number. Each HoldingPenLandingPageType
            // value must therefore share its numeric value with the matching HoldingPenEventType,
            // or events land on the wrong page.
            return (HoldingPenLandingPageType)eventType;
        }

        /// <summary>
        /// Builds the one-line summary by dispatching the deserialized payload to the event type's
        /// translator. Types with no case here, such as GroupMove and Unknown, drop through to an
        /// empty string. Any exception from parsing or a translator is logged, and the method
        /// returns an empty string in that case as well.
        /// </summary>
        public static string GetEventSummary(
            HoldingPenEvent holdingPenEvent,
            EventSummaryReferenceData referenceData)
        {
            // The literal text "null" would deserialize to a null dictionary. The guard returns
            // early, so translators are never handed a null payload.
            if(string.IsNullOrEmpty(holdingPenEvent.EventData) ||
               holdingPenEvent.EventData == "null")
            {
                return string.Empty;
            }

            try
            {
                Dictionary<string, object> jData = JsonConvert.DeserializeObject<Dictionary<string, object>>(holdingPenEvent.EventData);

                // Only the natural mating, health record, dose, complete health plan and feeder
                // calf translators receive referenceData. The others summarise from the payload
                // alone.
                switch (holdingPenEvent.EventType)
                {
                    case HoldingPenEventType.AssignEid:
                        return HoldingPenDataTranslator.AssignEidTranslator.Summary(jData);

                    case HoldingPenEventType.Calving:
                        return HoldingPenDataTranslator.CalvingTranslator.Summary(jData);

                    case HoldingPenEventType.BodyConditionScore:
                        return HoldingPenDataTranslator.BodyConditionScoreTranslator.Summary(jData);

                    case HoldingPenEventType.DIYMating:
                        return HoldingPenDataTranslator.DIYMatingTranslator.Summary(jData);

                    case HoldingPenEventType.DryOff:
                        return HoldingPenDataTranslator.DryOffTranslator.Summary(jData);

                    case HoldingPenEventType.Name:
                        return HoldingPenDataTranslator.NameTranslator.Summary(jData);

                    case HoldingPenEventType.Liveweight:
                        return HoldingPenDataTranslator.LiveweightTranslator.Summary(jData);

                    case HoldingPenEventType.NaitMovement:
                        return HoldingPenDataTranslator.NaitMovementTranslator.Summary(jData);

                    case HoldingPenEventType.NaturalMating:
                        return HoldingPenDataTranslator.NaturalMatingTranslator.Summary(jData, referenceData);

                    case HoldingPenEventType.PregnancyDiagnosis:
                        return HoldingPenDataTranslator.PregnancyDiagnosisTranslator.Summary(jData);

                    case HoldingPenEventType.Purchase:
                        return HoldingPenDataTranslator.PurchaseTranslator.Summary(jData);

                    case HoldingPenEventType.Removal:
                        return HoldingPenDataTranslator.RemovalTranslator.Summary(jData);

                    case HoldingPenEventType.Tag:
                        return HoldingPenDataTranslator.TagTranslator.Summary(jData);

                    // Adding and modifying a health record share one translator, as do the two
                    // dose events below. A change to that translator affects both event types.
                    case HoldingPenEventType.HealthRecord:
                    case HoldingPenEventType.ModifyHealthRecord:
                        return HoldingPenDataTranslator.HealthRecordTranslator.Summary(jData, referenceData);

                    case HoldingPenEventType.AddDose:
                    case HoldingPenEventType.GiveDose:
                        return HoldingPenDataTranslator.DoseTranslator.Summary(jData, referenceData);

                    case HoldingPenEventType.CompleteHealthPlan:
                        return HoldingPenDataTranslator.CompleteHealthPlanTranslator.Summary(jData, referenceData);

                    case HoldingPenEventType.NaitOnlyRegister:
                        return HoldingPenDataTranslator.NaitOnlyRegistrationTranslator.Summary(jData);
                    case HoldingPenEventType.NaitOnlyRemoval: 
                        return HoldingPenDataTranslator.NaitOnlyRemovalTranslator.Summary(jData);
                    case HoldingPenEventType.NaitOnlyFeederCalf: 
                        return HoldingPenDataTranslator.NaitOnlyFeederCalfTranslator.Summary(jData, referenceData);
                }             
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Failed to get event summary for event type {holdingPenEvent.EventType.ToString()}", ex);
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Removals are named after their removal type from the payload. Everything else, and any
        /// removal whose payload lacks a parseable RemovalType, uses the event type's description.
        /// </summary>
        public static string GetEventTypeName(HoldingPenEvent holdingPenEvent)
        {
            // Special case to handle removal types
            if (holdingPenEvent.EventType == HoldingPenEventType.Removal)
            {
                try
                {
                    Dictionary<string, object> jData = JsonConvert.DeserializeObject<Dictionary<string, object>>(holdingPenEvent.EventData);

                    // Enum.TryParse accepts either a member name or its numeric text, matching
                    // names case-sensitively. A value that matches neither falls through to the
                    // generic description.
                    if (jData.TryGetValue("RemovalType", out object removalType) && 
                        removalType is not null && 
                        Enum.TryParse<RemovalTypeDTO>(removalType.ToString(), out var rType))
                    {
                        return rType.Description();
                    }
                }
                catch (Exception e)
                {
                    // Parse failures are only logged, and control continues to the generic
                    // description below.
                    LogHelper.Error($"Failed to get event type name for removal {holdingPenEvent.EventType.ToString()}", e);
                }
            }

            return holdingPenEvent.EventType.Description();
        }

        /// <summary>
        /// Title for an event list page. Three types get shortened fixed titles. The NAIT-only
        /// pages reuse the event type's description, while all others use the landing page type's
        /// own description.
        /// </summary>
        public static string GetEventListTitle(HoldingPenLandingPageType type)
        {
            switch (type)
            {
                case HoldingPenLandingPageType.PregnancyDiagnosis:
                    return "Pregnancy";
                case HoldingPenLandingPageType.ModifyHealthRecord:
                    return "Modify health";
                case HoldingPenLandingPageType.CompleteHealthPlan:
                    return "Complete health";
                case HoldingPenLandingPageType.NaitOnlyRegister:
                    return HoldingPenEventType.NaitOnlyRegister.Description();
                case HoldingPenLandingPageType.NaitOnlyRemoval:
                    return HoldingPenEventType.NaitOnlyRemoval.Description();
                case HoldingPenLandingPageType.NaitOnlyFeederCalf:
                    return HoldingPenEventType.NaitOnlyFeederCalf.Description();
                default:
                    return type.Description();
            }
        }

        /// <summary>
        /// Title for a single event's detail page. Unlike the summary and row builders, this method
        /// has no exception handling, so a payload that fails to deserialize throws to the caller.
        /// </summary>
        public static string GetEventDetailTitle(HoldingPenEventModel model)
        {
            switch (model.EventType)
            {
                case HoldingPenEventType.PregnancyDiagnosis:
                    return "Pregnancy";
                case HoldingPenEventType.ModifyHealthRecord:
                    return "Modify health";
                case HoldingPenEventType.CompleteHealthPlan:
                    return "Complete health";
                case HoldingPenEventType.NaturalMating:

                    var eventData = JsonConvert.DeserializeObject<Dictionary<string, object>>(model.EventData);

                    // A present, non-null MatingType marks a run-with-bull mating and is titled by
                    // its mating type. Without it, the event is an observed mating.
                    if(eventData.TryGetValue("MatingType", out var matingType) && 
                       matingType != null)
                    {
                        // The raw value's text is parsed again as JSON into the run-with-bull
                        // mating type enum before its description is taken.
                        var type = JsonConvert.DeserializeObject<RunWithBullMatingEventMatingType>(matingType.ToString());
                        return type.Description();
                    }
                    return "Observed mating";
                case HoldingPenEventType.Removal:
                    Dictionary<string, object> jData = JsonConvert.DeserializeObject<Dictionary<string, object>>(model.EventData);
                    // A removal's title is the same text that RemovalTranslator produces as its
                    // summary.
                    return DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator.RemovalTranslator.Summary(jData);
            }    

            return model.EventType.Description();
        }

        /// <summary>
        /// Builds the label/value rows shown on an event's detail page. Every translator here
        /// receives referenceData. Types without a case return an empty list.
        /// </summary>
        public static List<HoldingPenEventDataRow> GetEventDataRows(
            HoldingPenEventModel holdingPenEvent, EventSummaryReferenceData referenceData)
        {   
            // Deserialization happens outside the try block, so malformed EventData throws to the
            // caller. Only translator failures are caught and logged.
            var jData = JsonConvert.DeserializeObject<Dictionary<string, object>>(holdingPenEvent.EventData);
            try
            {
                switch (holdingPenEvent.EventType)
                {
                    case HoldingPenEventType.AssignEid:
                        return HoldingPenDataTranslator.AssignEidTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.Calving:
                        return HoldingPenDataTranslator.CalvingTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.BodyConditionScore:
                        return HoldingPenDataTranslator.BodyConditionScoreTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.DIYMating:
                        return HoldingPenDataTranslator.DIYMatingTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.DryOff:
                        return HoldingPenDataTranslator.DryOffTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.Name:
                        return HoldingPenDataTranslator.NameTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.Liveweight:
                        return HoldingPenDataTranslator.LiveweightTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.NaitMovement:
                        return HoldingPenDataTranslator.NaitMovementTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.NaturalMating:
                        return HoldingPenDataTranslator.NaturalMatingTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.PregnancyDiagnosis:
                        return HoldingPenDataTranslator.PregnancyDiagnosisTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.Purchase:
                        return HoldingPenDataTranslator.PurchaseTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.Removal:
                        return HoldingPenDataTranslator.RemovalTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.Tag:
                        return HoldingPenDataTranslator.TagTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.HealthRecord:
                    case HoldingPenEventType.ModifyHealthRecord:
                        return HoldingPenDataTranslator.HealthRecordTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.AddDose:
                    case HoldingPenEventType.GiveDose:
                        return HoldingPenDataTranslator.DoseTranslator.EventDataRows(jData, referenceData);
                    case HoldingPenEventType.CompleteHealthPlan:
                        return HoldingPenDataTranslator.CompleteHealthPlanTranslator.EventDataRows(jData, referenceData);

                    case HoldingPenEventType.NaitOnlyRegister:
                        return HoldingPenDataTranslator.NaitOnlyRegistrationTranslator.EventDataRows(jData, referenceData);
                    case HoldingPenEventType.NaitOnlyRemoval: 
                        return HoldingPenDataTranslator.NaitOnlyRemovalTranslator.EventDataRows(jData, referenceData);
                    case HoldingPenEventType.NaitOnlyFeederCalf: 
                        return HoldingPenDataTranslator.NaitOnlyFeederCalfTranslator.EventDataRows(jData, referenceData);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Failed to get event detail rows for event type {holdingPenEvent.EventType.ToString()}", ex);
            }
            

            return new List<HoldingPenEventDataRow>();
        }

        /// <summary>
        /// Returns the display date text. Both NAIT-only registration and feeder calf events take a
        /// birth date from their payload, and every other type formats the event's Date.
        /// </summary>
        public static string GetEventDate(HoldingPenEventModel holdingPenEvent)
        {
            if (holdingPenEvent.EventType == HoldingPenEventType.NaitOnlyRegister)
            {
                //the birth date of NAIT register event is hold in the EventData field, not the relevant date column
                var jData = JsonConvert.DeserializeObject<Dictionary<string, object>>(holdingPenEvent.EventData);
                return HoldingPenDataTranslator.NaitOnlyRegistrationTranslator.BirthDate(jData);
            }
            else if (holdingPenEvent.EventType == HoldingPenEventType.NaitOnlyFeederCalf)
            {
                //the birth date of NAIT feeder calf event is hold in the EventData field, not the relevant date column
                var jData = JsonConvert.DeserializeObject<Dictionary<string, object>>(holdingPenEvent.EventData);
                return HoldingPenDataTranslator.NaitOnlyFeederCalfTranslator.BirthDate(jData);
            }
            // The stored Date is converted to the device's local time before formatting, so the
            // shown day can differ from the day recorded in another time zone.
            return holdingPenEvent.Date.LocalDateTime.GetDateTheWayEliLikesIt();
        }

        /// <summary>
        /// Label/value pair for one detail row. As a struct, it is copied whenever it is assigned
        /// or passed.
        /// </summary>
        public struct HoldingPenEventDataRow
        {
            public string Label { get; set; }
            public string Value { get; set; }

            public HoldingPenEventDataRow(string label, string value)
            {
                Label = label;
                Value = value;
            }
        }

        /// <summary>
        /// Orders rows by their Value, ascending. Parsed dates come first, oldest to newest, then
        /// "Yesterday", then "Today", and rows with a null Value come last. For example, "2nd Oct
        /// 2023", "Today", null and "Yesterday" sort to "2nd Oct 2023", "Yesterday", "Today", null.
        /// </summary>
        internal class RecentEventRowComparer : IComparer<HoldingPenEventDataRow>

        {
            public int Compare(HoldingPenEventDataRow first, HoldingPenEventDataRow second)
            {
                // A null first value ranks after any non-null value, and two nulls are equal.
                if (first.Value == null)
                {
                    if (second.Value == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                {
                    if (second.Value == null)
                    {
                        return -1;
                    }

                    // "Today" and "Yesterday" rank after any other date
                    if (first.Value == "Today")
                    {
                        if (second.Value == "Today")
                        {
                            return 0;
                        }

                        return 1;
                    }

                    if (first.Value == "Yesterday")
                    {
                        if (second.Value == "Today")
                        {
                            return -1;
                        }

                        if (second.Value == "Yesterday")
                        {
                            return 0;
                        }

                        return 1;
                    }

                    if (second.Value == "Today" || second.Value == "Yesterday")
                    {
                        return -1;
                    }

                    // the dates are day, month name and year, e.g. 23rd Oct 2023
                    // the ordinal suffix is stripped before parsing

                    string firstDateString = first.Value.Substring(0, 4).Replace("nd", "").Replace("th", "").Replace("rd", "").Replace("st", "") + first.Value[4..];
                    string secondDateString = second.Value[..4].Replace("nd", "").Replace("th", "").Replace("rd", "").Replace("st", "") + second.Value[4..];

                    // Both strings must parse with the invariant culture's English month
                    // abbreviations. If either fails, the pair is reported as equal.
                    if (DateTime.TryParseExact(firstDateString, "d MMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime firstDate) &&
                        DateTime.TryParseExact(secondDateString, "d MMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime secondDate))
                    {
                        if (firstDate > secondDate)
                        {
                            return 1;
                        }

                        if (secondDate > firstDate)
                        {
                            return -1;
                        }

                        return 0;
                    }
                    // Rows whose values are not in the expected date form tie with everything they
                    // are compared against here, so their position after sorting is not determined
                    // by their value.
                    return 0;
                }
            }
        }
    }
}
