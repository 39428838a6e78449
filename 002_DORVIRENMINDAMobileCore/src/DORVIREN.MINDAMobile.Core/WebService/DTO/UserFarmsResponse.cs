/*
 * Names the wire fields farmsField and location explicitly, so Farms and Location bind under those
 * names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class UserFarmsResponse
    {
        [DataMember(Name = "farmsField")]
        public List<FarmDTO> Farms { get; set; }

        [DataMember(Name = "location")]
        public string Location { get; set; }
    }
}
