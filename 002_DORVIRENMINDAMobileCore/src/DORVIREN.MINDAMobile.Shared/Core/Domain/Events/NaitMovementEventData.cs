/*
 * Holds the movement type plus the destination and current location names and numbers. Each is
 * optional and serialized as a DataMember.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    [DataContract]
    public class NaitMovementEventData
    {
        [DataMember]
        public MovementType? NaitMovementType { get; set; }

        [DataMember]
        public int? NaitDestinationNumber { get; set; }

        [DataMember]
        public string NaitDestinationName { get; set; }

        [DataMember]
        public string NaitCurrentLocationName { get; set; }

        [DataMember]
        public int? NaitCurrentLocationNumber { get; set; }
    }
}
