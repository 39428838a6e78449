/*
 * Data contract for one liveweight reading: the date it applies to and the weight as a decimal.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class LiveweightDTO
    {
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public decimal Weight { get; set; }
    }
}
