/*
 * Holds the dam and sire details of an animal as serialized members. Every numeric key and code is
 * nullable, so a parent with no known record can be sent as null.
 */
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class AncestryDTO
    {
        /// <summary>
        /// A null key means no dam record is linked. The string members below stay null in the same
        /// way.
        /// </summary>
        [DataMember]
        public int? DamAnimalKey { get; set; }
        
        [DataMember]
        public int? DamManagementNumber { get; set; }

        [DataMember]
        public string DamName { get; set; }

        [DataMember]
        public string DamBirthId { get; set; }

        [DataMember]
        public int? SireAnimalKey { get; set; }

        [DataMember]
        public int? SireBullCode { get; set; }

        [DataMember]
        public string SireName { get; set; }

        [DataMember]
        public string SireBirthId { get; set; }
    }
}
