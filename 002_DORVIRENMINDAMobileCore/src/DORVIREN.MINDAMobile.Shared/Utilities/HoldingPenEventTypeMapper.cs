/*
 * Turns a JSON array of NAIT-only events into a list typed as the base NaitOnlyEvent, picking the
 * concrete subclass from the NaitOnlyType passed in. DeserialiseListAsEventType chooses the
 * subclass, and InnerDeserialise parses the array as a list of that subclass and upcasts each
 * element.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    /// <summary>
    /// Helper class to deserialise lists of NAIT only events
    /// </summary>
    public static class NaitOnlyEventTypeMapper
    {
        /// <summary>
        /// Deserialises a json string to the eventType passed in
        /// </summary>
        /// <param name="json"></param>
        /// <param name="eventType"></param>
        /// <returns></returns>
        public static List<NaitOnlyEvent> DeserialiseListAsEventType(string json, NaitOnlyType eventType)
        {
            switch (eventType)
            {
                case NaitOnlyType.Register:
                    return InnerDeserialise<NaitOnlyRegisterEvent>(json);
                case NaitOnlyType.Removal:
                    return InnerDeserialise<NaitOnlyRemovalEvent>(json);
                case NaitOnlyType.FeederCalf:
                    return InnerDeserialise<NaitOnlyFeederCalfEvent>(json);
                default:
                    // A NaitOnlyType with no case here is logged and then thrown as
                    // NotImplementedException, so each new type needs its own case.
                    var newEx = new NotImplementedException("Add new event type to this method");
                    LogHelper.Error("NaitOnlyEventTypeMapper", newEx);
                    throw newEx;
            }
        }

        private static List<NaitOnlyEvent> InnerDeserialise<T>(string json) where T : NaitOnlyEvent
        {
            // The input must be a JSON array; the literal null deserialises to null, and Cast then
            // throws ArgumentNullException.
            return JsonConvert.DeserializeObject<List<T>>(json).Cast<NaitOnlyEvent>().ToList();
        }
    }
}
