/*
 * Data-contract shape for one treatment record exchanged with the web service, holding condition,
 * product, dose, withholding, completion and health plan details.
 */
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class TreatmentDTO
    {
        [DataMember]
        public string Condition { get; set; }
        [DataMember]
        public string Product { get; set; }
        [DataMember]
        public int? GivenDoses { get; set; }
        /// <summary>
        /// The dose amount is a nullable decimal, and its unit is carried separately as text in
        /// DoseUnitOfMeasure.
        /// </summary>
        [DataMember]
        public decimal? DoseAmount { get; set; }
        [DataMember]
        public string DoseUnitOfMeasure { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public DateTime? ReturnToVatDate { get; set; }
        /// <summary>
        /// Milk withholding is text paired with a separate duration-unit string, whereas meat
        /// withholding has no unit field.
        /// </summary>
        [DataMember]
        public string MilkWithholding { get; set; }
        [DataMember]
        public string MilkWithholdingUnitOfDuration { get; set; }
        [DataMember]
        public string MeatWithholding { get; set; }
        [DataMember]
        public bool IsCompleted { get; set; }
        [DataMember]
        public DateTime? CompletedDate { get; set; }
        [DataMember]
        public DateTime? LastTreatmentDate { get; set; }
        [DataMember]
        public int? HealthPlanDosesAdministered { get; set; }
        [DataMember]
        public int? HealthPlanDosesPlanned { get; set; }
        [DataMember]
        public bool IsHealthPlan { get; set; }
        /// <summary>
        /// These are four independent flags, so any combination, including none, can be set.
        /// </summary>
        [DataMember]
        public bool IsLFAffected { get; set; }
        [DataMember]
        public bool IsRFAffected { get; set; }
        [DataMember]
        public bool IsLRAffected { get; set; }
        [DataMember]
        public bool IsRRAffected { get; set; }
    }
}
