/*
 * Pairs the birth ID and AHB ID forms of a calf identifier for data-contract serialization. Each
 * AHB ID part is nullable, so any of them may be absent.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService
{
    [DataContract]
    public class CalfIdDTO
    {
        [DataMember]
        public BirthIdDTO BirthId { get; set; }
        [DataMember]
        public AhbIdDTO AhbId { get; set; }
    }
    [DataContract]
    public class AhbIdDTO
    {
        [DataMember]
        public int? HerdNumber {get;set;}
        [DataMember]
        public int? Year { get; set; }
        [DataMember]
        public int? SequenceNumber { get; set; }
    }
}
