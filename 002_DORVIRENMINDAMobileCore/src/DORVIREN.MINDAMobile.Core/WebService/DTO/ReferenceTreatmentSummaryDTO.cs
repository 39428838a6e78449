/*
 * Summary of applied treatment: a short count of applied doses and the last treatment date, with
 * its time of day as raw text and as a nullable enum.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ReferenceTreatmentSummaryDTO
    {
        [DataMember]
        public short AppliedDoseCount { get; set; }

        [DataMember]
        public DateTimeOffset? LastTreatmentDate { get; set; }

        [DataMember]
        public string LastTreatmentDateTimeOfDayValue { get; set; }

        [DataMember]
        public ReferenceTimeOfDayDTO? LastTreatmentDateTimeOfDay { get; set; }
    }
}
