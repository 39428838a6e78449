/*
 * Base data contract for standalone NAIT events, filled from a domain event and its associated Eid
 * record. Subclasses add fields specific to each event kind.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using NewtonJsonConverters = Newtonsoft.Json.Converters;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaitOnlyDTO
    {
        [DataMember]
        public Guid EventId { get; set; }

        /// <summary>
        /// IsoDateTimeConverter makes Json.NET read and write this date in ISO 8601 form.
        /// </summary>
        [DataMember]
        [Newtonsoft.Json.JsonConverter(typeof(NewtonJsonConverters.IsoDateTimeConverter))]
        public DateTime Date { get; set; }

        [DataMember]
        public int? Version { get; set; }

        [DataMember]
        public string Eid { get; set; }

        #region Contructors

        public NaitOnlyDTO(NaitOnlyEvent naitOnlyEvent, NaitOnlyAssociatedEid associatedEid)
        {
            // The event id comes from the associated Eid record, not from the event, and Version
            // is left null by this constructor.
            EventId = associatedEid.Id;
            // The event date passes through EnsureSqlDateIsNotTheWrongKind before it is stored.
            Date = SqlDateFixExtensions.EnsureSqlDateIsNotTheWrongKind(naitOnlyEvent.EventDate);
            Eid = associatedEid.EID;
        }

        public NaitOnlyDTO()
        {
        }

        #endregion
    }
}
