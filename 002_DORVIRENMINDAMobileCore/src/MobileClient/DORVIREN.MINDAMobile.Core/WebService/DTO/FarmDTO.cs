/*
 * Describes a farm: its ID, name, owner, optional grazing targets and the user's permissions on
 * it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class FarmDTO
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string OwnerName { get; set; }

        /// <summary>
        /// Nullable, so a farm with no grazing target sends null rather than zero.
        /// </summary>
        [DataMember]
        public int? PreGrazingTarget { get; set; }

        [DataMember]
        public int? PostGrazingTarget { get; set; }

        /// <summary>
        /// Holds the domain Permissions type directly, not a separate DTO.
        /// </summary>
        [DataMember]
        public List<Permissions> Accesses { get; set; }
    }
}
