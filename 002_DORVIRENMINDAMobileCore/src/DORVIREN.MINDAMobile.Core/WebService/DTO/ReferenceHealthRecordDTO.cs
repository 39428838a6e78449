/*
 * Parsed body of a health record: condition, treatment, return-to-vat and withholding details, and
 * four affected flags. Several values arrive both as raw text and as a nullable enum.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ReferenceHealthRecordDTO
    {
        /// <summary>
        /// This and AnimalGroupBpNumber have no DataMember on a DataContract class, so
        /// serialization skips them and ReferenceHealthRecord.Data never fills them from the
        /// payload.
        /// </summary>
        public Guid HealthRecordId { get; set; }

        public string AnimalGroupBpNumber { get; set; }

        [DataMember]
        public int AnimalKey { get; set; }

        [DataMember]
        public DateTimeOffset Date { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public DateTimeOffset? SeparatedDate { get; set; }

        [DataMember]
        public DateTimeOffset? CompletedDate { get; set; }

        [DataMember]
        public string ConditionCode { get; set; }

        [DataMember]
        public ReferenceConditionDTO Condition { get; set; }

        [DataMember]
        public ReferenceTreatmentDTO Treatment { get; set; }

        [DataMember]
        public DateTimeOffset? ReturnToVatDate { get; set; }

        /// <summary>
        /// Raw text of the return-to-vat time of day, sent alongside the nullable enum form below;
        /// both are serialized.
        /// </summary>
        [DataMember]
        public string ReturnToVatDateTimeOfDayValue { get; set; }

        [DataMember]
        public ReferenceTimeOfDayDTO? ReturnToVatDateTimeOfDay { get; set; }

        [DataMember]
        public short? VetRecommendedMeatWithholdDays { get; set; }

        [DataMember]
        public short? VetRecommendedMilkWithholdDuration { get; set; }

        [DataMember]
        public short? VetRecommendedMilkWithHoldHours { get; set; }

        /// <summary>
        /// Unit for VetRecommendedMilkWithholdDuration as text, with its enum form on the next
        /// member.
        /// </summary>
        [DataMember]
        public string VetRecommendedMilkWithholdUnitOfDurationValue { get; set; }

        [DataMember]
        public TreatmentDurationUnitDTO? VetRecommendedMilkWithholdUnitOfDuration { get; set; }

        [DataMember]
        public bool IsLFAffected { get; set; }

        [DataMember]
        public bool IsRFAffected { get; set; }

        [DataMember]
        public bool IsLRAffected { get; set; }

        [DataMember]
        public bool IsRRAffected { get; set; }

        [DataMember]
        public string GivenBy { get; set; }
    }
}
