/*
 * Lets Json.NET read polymorphic AnimalEvent data. The generic base converter loads each JSON
 * object, asks a subclass which concrete type to create, and then fills that instance from the
 * same JSON. JsonEventConverter makes that choice from the object's EventType property, using the
 * same case mapping as AnimalEventTypeMapper. It only reads, and writing is left to Json.NET's
 * default serialisation.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract Type GetType(Type objectType, JObject jObject);

        /// <summary>
        /// Accepts T and any type assignable to it, so declared AnimalEvent properties and list
        /// elements are routed through this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // Load JObject from stream
            JObject jObject = JObject.Load(reader);

            // Loading into a JObject first lets GetType inspect a property before any object
            // exists. Activator.CreateInstance needs the chosen type to have a public
            // parameterless constructor, and Populate then replays the buffered tokens onto the
            // new instance.
            object target = Activator.CreateInstance(GetType(objectType, jObject));
            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);


            return target;
        }
    }


    public class JsonEventConverter : JsonCreationConverter<AnimalEvent>
    {
        protected override Type GetType(Type objectType, JObject jObject)
        {

            // The value is parsed by enum member name, case-sensitively. A missing property passes
            // null and Enum.Parse throws; an unknown name throws ArgumentException. Both of these
            // happen before the logging below. A numeric string that names no member parses to an
            // undefined value and falls through the switch.
            var type = Enum.Parse(typeof(EventType), (string)jObject.Property("EventType"));

            // Enum.Parse returns a boxed EventType, so this check passes whenever parsing
            // succeeded.
            if (type is EventType)
            {
                switch ((EventType)type)
                {
                    case EventType.DIYMating:
                    case EventType.NaturalMating:
                        return typeof(MatingEvent);
                    case EventType.Heat:
                        return typeof(HeatEvent);
                    case EventType.HealthRecord:
                        return typeof(HealthEvent);
                    case EventType.Calving:
                        return typeof(CalvingEvent);
                    case EventType.CompleteHealthPlan:
                        return typeof(CompleteHealthPlanEvent);
                    case EventType.AddDose:
                        return typeof(AddDoseEvent);
                    case EventType.GiveDose:
                        return typeof(GiveDoseEvent);
                    case EventType.PregnancyDiagnosis:
                        return typeof(PregnancyDiagnosisEvent);
                    case EventType.Removal:
                        return typeof(RemovalEvent);
                    case EventType.Tag:
                        return typeof(TagEvent);
                    case EventType.BodyConditionScore:
                        return typeof(BodyConditionScoreEvent);
                    case EventType.Liveweight:
                        return typeof(LiveweightEvent);
                    case EventType.NaitMovement:
                        return typeof(NaitMovementEvent);
                    case EventType.AssignEid:
                        return typeof(AssignEidEvent);
                    case EventType.DryOff:
                        return typeof(DryOffEvent);
                }
            }

            var exception = new NotImplementedException("Add new event type to this method");
            LogHelper.Error("AnimalEventTypeMapper", exception);
            throw exception;
        }

        /// <summary>
        /// Because CanWrite is false, Json.NET serialises events with its default behaviour and
        /// never calls WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException("Not necessary because CanWrite is false. This converter will be skipped if trying to serialise");
        }
    }
}
