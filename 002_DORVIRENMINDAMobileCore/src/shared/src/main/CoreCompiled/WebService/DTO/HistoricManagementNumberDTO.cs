/*
 * Data contract for one management number of an animal group, with a start time. Only the end time
 * is nullable; the value, the group number and the start time always carry a value.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HistoricManagementNumberDTO
    {
        [DataMember] public int Value { get; set; }
        [DataMember] public int AnimalGroupBpNumber { get; set; }
        [DataMember] public DateTime ManagementNumberStartTime { get; set; }
        [DataMember] public DateTime? ManagementNumberEndTime { get; set; }
    }
}
