/*
 * One available electronic ID, with its birth ID and transmit time.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class AvailableEidDTO
    {
        [DataMember]
        public string ElectronicId { get; set; }

        [DataMember]
        public string BirthId { get; set; }

        [DataMember]
        public DateTime TransmitTime { get; set; }
    }
}
