/*
 * Data contract holding an enrolment flag, an optional default location number and a list of
 * locations.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaitDetailsDTO
    {
        [DataMember]
        public bool Enrolled { get; set; }

        [DataMember]
        public int? DefaultNaitLocation { get; set; }

        [DataMember]
        public List<NaitLocationDTO> NaitLocations { get; set; }
    }
}
