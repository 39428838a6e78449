using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PaddocksResponse
    {
        [DataMember(Name = "paddocksField")]
        public List<PaddockDTO> Paddocks { get; set; }
    }
}
