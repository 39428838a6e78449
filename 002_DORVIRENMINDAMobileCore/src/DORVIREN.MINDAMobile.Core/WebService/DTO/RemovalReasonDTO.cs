/*
 * Response listing removal reasons for one species, where each entry pairs a fate cause with its
 * fate codes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class FateCauseAndFateCodeDTO
    {
        [DataMember]
        public RemovalReasonDTO FateCause { get; set; }

        /// <summary>
        /// Plain string array of the codes that belong to FateCause.
        /// </summary>
        [DataMember]
        public string[] FateCodes { get; set; }
    }

    [DataContract]
    public class RemovalReasonsResponse
    {
        [DataMember]
        public string SpeciesCode { get; set; }

        [DataMember]
        public List<FateCauseAndFateCodeDTO> FateCauseAndFateCodes { get; set; }
    }
}
