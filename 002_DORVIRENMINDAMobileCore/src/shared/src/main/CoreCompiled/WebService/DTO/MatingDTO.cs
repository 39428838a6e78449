/*
 * Data contract for a mating record with optional mating and pre-mating heat dates, a bull name
 * and key, and a mating type held as a nullable decimal.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class MatingDTO
    {
        [DataMember]
        public DateTime? MatingDate { get; set; }

        [DataMember]
        public DateTime? PreMatingHeatDate { get; set; }

        [DataMember]
        public string BullName { get; set; }

        [DataMember]
        public int? BullAnimalKey { get; set; }

        [DataMember]
        public decimal? MatingType { get; set; }
    }
}
