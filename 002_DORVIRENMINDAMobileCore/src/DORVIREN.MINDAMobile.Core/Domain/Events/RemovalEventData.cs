/*
 * Carries the details of an animal removal as a data contract in which every property is a
 * serialized member. Next to the shared RemovalType, reason and destination fields, the groups
 * after each comment hold fields for particular removal kinds: private transfer buyer codes, the
 * cull disposal method, the move-on current location and the died type.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.Domain.Events;

[DataContract]
public class RemovalEventData
{
    [DataMember]
    public RemovalType RemovalType { get; set; }

    [DataMember]
    public string ReasonCode { get; set; }

    [DataMember]
    public string ReasonDescription { get; set; }

    [DataMember]
    public int? NaitDestinationNumber { get; set; }

    [DataMember]
    public string NaitDestinationName { get; set; }

    // Private Transfer
    [DataMember]
    public string BuyerParticipantCode { get; set; }

    [DataMember]
    public int? BuyerRegionCode { get; set; }

    [DataMember]
    public int? BuyerHerdCode { get; set; }

    // Cull
    [DataMember]
    public MindaEnum DisposalMethod { get; set; }

    // Move On
    [DataMember]
    public int? NaitCurrentLocationNumber { get; set; }

    [DataMember]
    public string NaitCurrentLocationName { get; set; }

    // Died
    [DataMember]
    public MindaEnum DiedType { get; set; }
}
