/*
 * Turns a JSON array into a list of base AnimalEvent objects, choosing the concrete event class
 * from the EventType the caller passes in. The public method only picks the type, and the shared
 * generic helper does the parsing and the upcast, so each supported event type is a single case
 * line. An EventType that has no case is logged and then raised as NotImplementedException.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public static class AnimalEventTypeMapper
    {
        public static List<AnimalEvent> DeserialiseListAsEventType(string json, EventType eventType)
        {
            // DIYMating and NaturalMating share one case, so both produce MatingEvent objects. The
            // JSON content is never checked against the EventType the caller gives.
            switch (eventType)
            {
                case EventType.DIYMating:
                case EventType.NaturalMating:
                    return InnerDeserialise<MatingEvent>(json);
                case EventType.Heat:
                    return InnerDeserialise<HeatEvent>(json);
                case EventType.HealthRecord:
                    return InnerDeserialise<HealthEvent>(json);
                case EventType.Calving:
                    return InnerDeserialise<CalvingEvent>(json);
                case EventType.CompleteHealthPlan:
                    return InnerDeserialise<CompleteHealthPlanEvent>(json);
                case EventType.AddDose:
                    return InnerDeserialise<AddDoseEvent>(json);
                case EventType.GiveDose:
                    return InnerDeserialise<GiveDoseEvent>(json);
                case EventType.PregnancyDiagnosis:
                    return InnerDeserialise<PregnancyDiagnosisEvent>(json);
                case EventType.Removal:
                    return InnerDeserialise<RemovalEvent>(json);
                case EventType.Tag:
                    return InnerDeserialise<TagEvent>(json);
                case EventType.BodyConditionScore:
                    return InnerDeserialise<BodyConditionScoreEvent>(json);
                case EventType.Liveweight:
                    return InnerDeserialise<LiveweightEvent>(json);
                case EventType.NaitMovement:
                    return InnerDeserialise<NaitMovementEvent>(json);
                case EventType.AssignEid:
                    return InnerDeserialise<AssignEidEvent>(json);
                case EventType.DryOff:
                    return InnerDeserialise<DryOffEvent>(json);
            }

            // This is reached only when no case returned. The exception is logged first and then
            // thrown, so the log entry is written whatever the caller does with the exception.
            var exception = new NotImplementedException("Add new event type to this method");
            LogHelper.Error("AnimalEventTypeMapper", exception);
            throw exception;
        }

        private static List<AnimalEvent> InnerDeserialise<T>(string json) where T : AnimalEvent
        {
            // Deserialising as List<T> lets Json.NET fill the properties specific to the subclass.
            // Each element is then upcast into a new List<AnimalEvent>, because a List<T> is not
            // itself a List<AnimalEvent>.
            var deserialisedObject = JsonConvert.DeserializeObject<List<T>>(json);
            return deserialisedObject.Cast<AnimalEvent>().ToList();
        }
    }
}
