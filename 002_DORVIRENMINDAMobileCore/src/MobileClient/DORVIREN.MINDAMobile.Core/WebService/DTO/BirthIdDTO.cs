/*
 * A birth ID split into herd, year and sequence parts.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class BirthIdDTO
    {
        [DataMember]
        public string Herd { get; set; }
        [DataMember]
        public int Year { get; set; }
        [DataMember]
        public int Sequence { get; set; }
    }
}
