/*
 * Describes a health record as exchanged with the web service. HealthRecordDTO holds the
 * condition, the affected body parts, withholding and the pending state, and nests a
 * HealthTreatmentDTO, which lists a PlannedDoseDTO for each scheduled dose. All three classes are
 * plain data with no constructors or logic.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HealthRecordDTO
    {
        [DataMember]
        public string HealthPlanId { get; set; }

        /// <summary>
        /// DateCreated is not nullable, so an unset value reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        [DataMember]
        public DateTime DateCreated { get; set; }

        [DataMember]
        public string ConditionCode { get; set; }

        [DataMember]
        public HealthTreatmentDTO Treatment { get; set; }

        [DataMember]
        public bool IsLFAffected { get; set; }

        [DataMember]
        public bool IsLRAffected { get; set; }

        [DataMember]
        public bool IsRFAffected { get; set; }

        [DataMember]
        public bool IsRRAffected { get; set; }

        /// <summary>
        /// Milk withholding is a number plus a separate unit string, unlike the hours-only field on
        /// HealthEventDTO, so the two must be read together.
        /// </summary>
        [DataMember]
        public int? MilkWithholdingDuration { get; set; }

        [DataMember]
        public string MilkWithholdingUnitOfDuration { get; set; }

        [DataMember]
        public int? MeatWithholdingDays { get; set; }

        [DataMember]
        public DateTime? ReturnToVatDate { get; set; }

        [DataMember]
        public string ReturnToVatTimeOfDay { get; set; }

        [DataMember]
        public DateTime? SeparatedDate { get; set; }

        [DataMember]
        public bool IsPending { get; set; }
        
        [DataMember]
        public bool IsCompletedPending { get; set; }

        [DataMember]
        public DateTime? CompletedDate { get; set; }
        
        [DataMember]
        public DateTime? MeatWithholdingReturnDate { get; set; }
    }

    [DataContract]
    public class HealthTreatmentDTO
    {
        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public int? AppliedDoseCount { get; set; }

        [DataMember]
        public DateTime? LastTreatmentDate { get; set; }

        [DataMember]
        public string LastTreatmentTimeOfDay { get; set; }
        
        /// <summary>
        /// DoseAmount is a plain decimal, so an absent amount reads as 0 rather than null.
        /// </summary>
        [DataMember]
        public decimal DoseAmount { get; set; }
        
        [DataMember]
        public string DoseUnitOfMeasure { get; set; }

        [DataMember]
        public List<PlannedDoseDTO> PlannedDoses { get; set; }
    }

    [DataContract]
    public class PlannedDoseDTO
    {
        [DataMember]
        public string PlannedDoseId { get; set; }

        [DataMember]
        public DateTime PlannedTime { get; set; }

        /// <summary>
        /// AdministeredTime is nullable, and IsPending is a separate flag that nothing here derives
        /// from it.
        /// </summary>
        [DataMember]
        public DateTime? AdministeredTime { get; set; }

        [DataMember]
        public bool IsPending { get; set; }
    }
}
