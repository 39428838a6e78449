/*
 * Wraps the list of paddocks returned by the web service for data-contract serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PaddocksResponse
    {
        [DataMember]
        public List<PaddockDTO> Paddocks { get; set; }
    }
}
