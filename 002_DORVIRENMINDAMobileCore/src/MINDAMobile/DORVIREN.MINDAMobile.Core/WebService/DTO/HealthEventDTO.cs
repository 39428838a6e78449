/*
 * Flattens a HealthEvent into the shape uploaded to the web service. The constructor first lets
 * the AnimalEventDTO base fill the shared event fields from the event and its AssociatedCow. It
 * then copies the diagnosis, treatment, dose and withholding data, packs the four body-part flags
 * into an AffectedBodyPartDTO, and derives SeparationDate from the separation flag. RecordType,
 * BatchNumber, the batch and last-dose dates, the return-to-vat members and ReturnToVat are not
 * set by the constructor and stay null.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HealthEventDTO : AnimalEventDTO
    {
        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public string ConditionCode { get; set; }

        [DataMember]
        public AffectedBodyPartDTO AffectedBodyPart { get; set; }

        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public int? DoseCount { get; set; }

        [DataMember]
        public decimal? DoseAmount { get; set; }

        [DataMember]
        public string DoseUnitOfMeasure { get; set; }

        [DataMember]
        public int? MeatWithholdingDays { get; set; }

        [DataMember]
        public int? MilkWithholdingHours { get; set; }

        /// <summary>
        /// When Json.NET handles this member, IsoDateTimeConverter reads and writes it as ISO 8601
        /// text; the other three nullable dates do the same.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime? SeparationDate { get; set; }

        [DataMember]
        public string GivenBy { get; set; }

        [DataMember]
        public string RecordType { get; set; }

        [DataMember]
        public string BatchNumber { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime? BatchExpiryDate { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime? LastDoseAdminDate { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime? MilkReturnToVatDate { get; set; }

        [DataMember]
        public string MilkReturnToVatTimeOfDay { get; set; }

        [DataMember]
        public string LastDoseAdminTimeOfDay { get; set; }

        [DataMember]
        public string AnimalGroupBpNumber { get; set; }

        [DataMember]
        public DateAndTimeSessionDTO ReturnToVat { get; set; }

        public HealthEventDTO(HealthEvent healthEvent, AssociatedCow associatedCow)
            : base(healthEvent, associatedCow)
        {
            // Source is the fixed value "Mobile" for every event built here; the parameterless
            // constructor leaves it null.
            Source = "Mobile";
            ConditionCode = healthEvent.Data.DiagnosisCode;
            // The flags go in the constructor's lf, rf, lr, rr order, so swapping two arguments
            // would silently move a flag to another property.
            AffectedBodyPart = new AffectedBodyPartDTO(healthEvent.Data.IsLFAffected, healthEvent.Data.IsRFAffected, healthEvent.Data.IsLRAffected, healthEvent.Data.IsRRAffected);
            ProductCode = healthEvent.Data.TreatmentCode;
            DoseCount = healthEvent.Data.NumberOfDoses;
            DoseAmount = healthEvent.Data.DoseAmount;
            // The unit of measure is sent as the text that ToString produces, not as its own type.
            DoseUnitOfMeasure = healthEvent.Data.DoseUnitOfMeasure.ToString();
            MeatWithholdingDays = healthEvent.Data.MeatWithholdingPeriod;
            MilkWithholdingHours = healthEvent.Data.MilkWithholdingHours;                   
            // Separation has no date of its own: when IsSeparated is true, the event's EventDate
            // is used, and otherwise the value is null. For example, a separated animal reports
            // the same date as the event itself.
            SeparationDate = healthEvent.Data.IsSeparated ? healthEvent.EventDate : (DateTime?)null;      
            GivenBy = healthEvent.Data.GivenBy;
            AnimalGroupBpNumber = healthEvent.AnimalGroupBPNumber;
        }

        /// <summary>
        /// Builds an empty instance for serializers to fill member by member; no base data is
        /// copied.
        /// </summary>
        public HealthEventDTO()
        {
        }
    }

    /// <summary>
    /// Holds one flag for each of LF, RF, LR and RR. The class has only the four-argument
    /// constructor.
    /// </summary>
    [DataContract]
    public class AffectedBodyPartDTO
    {
        [DataMember]
        public bool LF { get; set; }

        [DataMember]
        public bool RF { get; set; }

        [DataMember]
        public bool LR { get; set; }

        [DataMember]
        public bool RR { get; set; }

        public AffectedBodyPartDTO(bool lf, bool rf, bool lr, bool rr)
        {
            LF = lf;
            RF = rf;
            LR = lr;
            RR = rr;
        }
    }
}
