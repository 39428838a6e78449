/*
 * One somatic cell count result: the test date and the count as an integer.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class SccResultDTO
    {
        [DataMember]
        public DateTime TestDate { get; set; }

        [DataMember]
        public int SomaticCellCount { get; set; }
    }
}
