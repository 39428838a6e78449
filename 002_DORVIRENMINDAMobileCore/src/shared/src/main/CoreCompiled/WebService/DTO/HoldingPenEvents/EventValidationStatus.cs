/*
 * Data contract for the validation outcome of one event. It holds lists of error and warning
 * messages, a final status text, and a numeric status with its description.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class EventValidationResults
    {
        [DataMember] public List<string> Errors { get; set; }
        [DataMember] public List<string> Warnings { get; set; }
        [DataMember] public string FinalValidationStatus { get; set; }
        [DataMember] public int Status { get; set; }
        [DataMember] public string StatusDescription { get; set; }
    }
}
