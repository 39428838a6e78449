/*
 * One scheduled dose: its planned date and an optional administered date, both with offsets.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ReferenceTreatmentPlannedDoseDTO
    {
        [DataMember]
        public DateTimeOffset PlannedDate { get; set; }

        [DataMember]
        public DateTimeOffset? AdministeredDate { get; set; }
    }
}
