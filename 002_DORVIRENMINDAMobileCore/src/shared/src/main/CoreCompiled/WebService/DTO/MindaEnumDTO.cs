/*
 * Data contract for one enumeration entry, given by its description and integer value, plus an
 * array of related enum values.
 */
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class MindaEnumDTO
    {
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public int[] RelatedEnumFilterValues { get; set; }
    }
}
