/*
 * Deserializes JSON into the matching concrete NaitOnlyEvent subclass, chosen by the object's
 * "EventType" string. GetType maps the parsed NaitOnlyType to the concrete type, and unmapped
 * values are logged and thrown. The converter handles reading only.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public class JsonNaitOnlyEventConverter : JsonCreationConverter<NaitOnlyEvent>
    {
        protected override Type GetType(Type objectType, JObject jObject)
        {
            // Enum.Parse is case-sensitive and throws for an unknown name. A numeric string parses
            // even when no member has that value, and then falls through to the exception below.
            object eventType = Enum.Parse(typeof(NaitOnlyType), (string)jObject.Property("EventType"));

            if (eventType is NaitOnlyType)
            {
                switch ((NaitOnlyType)eventType)
                {
                    case NaitOnlyType.Register:
                        return typeof(NaitOnlyRegisterEvent);
                    case NaitOnlyType.Removal:
                        return typeof(NaitOnlyRemovalEvent);
                    case NaitOnlyType.FeederCalf:
                        return typeof(NaitOnlyFeederCalfEvent);
                }
            }

            // Reached for any parsed value without a case above.
            NotImplementedException ex = new NotImplementedException("Add new event type to this method");
            LogHelper.Error("NaitOnlyEventTypeMapper", ex);

            throw ex;
        }

        /// <summary>
        /// Returning false makes Json.NET serialize these events with its default behaviour instead
        /// of calling WriteJson.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not necessary because CanWrite is false.  This converter will be skipped if trying to serialise.
            throw new NotImplementedException("Not necessary because CanWrite is false. This converter will be skipped if trying to serialise");
        }        
    }
}
