/*
 * Serializable result of an event diff. It carries a herd lock flag, new or updated events keyed
 * by Guid, the ids of approved or deleted events, and validation results and reference health
 * records keyed by Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class EventDiffResponse
    {
        [DataMember]
        public bool IsHerdLocked { get; set; }

        [DataMember]
        public Dictionary<Guid, HoldingPenEventDTO> NewOrUpdatedEvents { get; set; }

        [DataMember]
        public List<Guid> ApprovedOrDeletedEventIds { get; set; }

        [DataMember]
        public Dictionary<Guid, EventValidationResults> ValidationResults { get; set; }

        [DataMember]
        public Dictionary<Guid, object> ReferenceHealthRecords { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps this flag out of the payload, so it is never read from a response
        /// and must be set locally.
        /// </summary>
        [IgnoreDataMember]
        public bool IsResponseOK { get; set; }
    }
}
