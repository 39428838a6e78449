/*
 * Reply holding a user's herds: Herds keeps its property name on the wire, while Location maps to
 * a lowercase location field.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDASuite.Core.WebService.DTO
{
    [DataContract]
    public class UserHerdsResponse
    {
        [DataMember]
        public List<HerdDTO> Herds { get; set; }

        [DataMember(Name = "location")]
        public string Location { get; set; }
    }
}
