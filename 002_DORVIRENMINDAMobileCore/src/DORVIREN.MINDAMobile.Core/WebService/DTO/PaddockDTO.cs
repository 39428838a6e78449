/*
 * Wire shape of a paddock with its last recorded pasture covers. Each member has an explicit
 * serialized name ending in 'Field', so renaming a property leaves the contract unchanged, but
 * editing a Name breaks it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PaddockDTO
    {
        [DataMember(Name = "nameField")] public string Name { get; set; }

        [DataMember(Name = "idField")] public int ID { get; set; }

        [DataMember(Name = "areaField")] public decimal? Area { get; set; }

        [DataMember(Name = "farmIdField")] public int FarmID { get; set; }

        [DataMember(Name = "walkOrderField")] public int? WalkOrder { get; set; }

        [DataMember(Name = "lastRecordedCoversField")]
        public List<PastureCoverDTO> PastureCovers { get; set; }

        [DataMember(Name = "inRotationField")] public bool InRotation { get; set; }
    }
}
