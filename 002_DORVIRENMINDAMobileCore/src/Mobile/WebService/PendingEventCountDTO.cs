/*
 * Receives pending event counts as a list of per-event-type summaries. The count in each summary
 * is nullable and may be absent.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.WebService
{
    [DataContract]
    public class PendingEventCountDTO 
    {
        [DataMember]
        public List<EventSummary> EventSummaries { get; set; }

        public struct EventSummary
        {
            public int? Count { get; set; }
            public string EventType { get; set; }
        }
    }
}
