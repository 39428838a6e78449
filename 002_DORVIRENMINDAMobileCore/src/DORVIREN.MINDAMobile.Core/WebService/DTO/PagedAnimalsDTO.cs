/*
 * Holds one page of animal records with a total count and a last key, serialized as a data
 * contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PagedAnimalsDTO
    {
        [DataMember]
        public IEnumerable<AnimalDTO> Animals { get; set; }

        [DataMember]
        public int TotalCount { get; set; }

        [DataMember]
        public int LastKey { get; set; }
    }
}
