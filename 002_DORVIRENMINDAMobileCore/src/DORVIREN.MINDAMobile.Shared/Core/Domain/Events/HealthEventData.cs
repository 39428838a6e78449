/*
 * Holds a health event's diagnosis, dosing, withholding, quarter and schedule fields, plus the
 * stored treatment. Because the class carries [DataContract], DataContract serializers and
 * Json.NET serialize only the [DataMember] properties. The Display properties and
 * MilkWithholdingHours are computed from the stored fields. MilkWithholdingInDays decides whether
 * MilkWithholdingPeriod is read as days or hours, both in the display text and in
 * MilkWithholdingHours.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    [DataContract]
    public class HealthEventData
    {
        [DataMember]
        public string DiagnosisCode { get; set; }

        [DataMember]
        public string DiagnosisDescription { get; set; }

        [DataMember]
        public string TreatmentCode { get; set; }

        [DataMember]
        public string TreatmentDescription { get; set; }

        [DataMember]
        public int? NumberOfDoses { get; set; }

        [DataMember]
        public decimal? DoseAmount { get; set; }

        [DataMember]
        public DosageUnits? DoseUnitOfMeasure { get; set; }

        /// <summary>
        /// Not serialized. NumberOfDoses 1 gives "Single dose of" followed by the amount and the
        /// unit description. Any other count leads the text, so 3 doses of amount 5 gives "3 doses
        /// of 5" and then the unit. A null count or amount interpolates as empty text.
        /// </summary>
        public string DoseDisplay
        {
            get
            {
                if (NumberOfDoses == 1)
                {
                    return $"Single dose of {DoseAmount.ToString()} {EnumUtil.Description(DoseUnitOfMeasure)}";
                }
                return $"{NumberOfDoses} doses of {DoseAmount.ToString()} {EnumUtil.Description(DoseUnitOfMeasure)}";
            }
        }

        [DataMember]
        public bool IsLFAffected { get; set; }

        [DataMember]
        public bool IsRFAffected { get; set; }

        [DataMember]
        public bool IsLRAffected { get; set; }

        [DataMember]
        public bool IsRRAffected { get; set; }

        [DataMember]
        public bool IsSeparated { get; set; }

        [DataMember]
        public int? MilkWithholdingPeriod { get; set; }

        [DataMember]
        public bool MilkWithholdingInDays { get; set; }

        /// <summary>
        /// Empty when there is no period. Otherwise gives the number and "day" or "hour", made
        /// plural unless the period is 1, for example "1 day" or "36 hours".
        /// </summary>
        public string MilkWithholdingDisplay
        {
            get
            {
                if (MilkWithholdingPeriod != null)
                    return $"{MilkWithholdingPeriod.ToString()} {(MilkWithholdingInDays ? "day" : "hour")}{(MilkWithholdingPeriod == 1 ? string.Empty : "s")}";
                return String.Empty;
            }
        }

        [DataMember]
        public int? MeatWithholdingPeriod { get; set; }

        /// <summary>
        /// Always in days, unlike the milk period.
        /// </summary>
        public string MeatWithholdingDisplay
        {
            get
            {
                if (MeatWithholdingPeriod != null)
                {
                    return $"{MeatWithholdingPeriod.Value} day{(MeatWithholdingPeriod == 1? string.Empty : "s")}";
                }
                return string.Empty;
            }
        }

        [DataMember]
        public string GivenBy { get; set; }

        [DataMember]
        public int? Frequency { get; set; }

        [DataMember]
        public Interval FrequencyInterval { get; set; }

        /// <summary>
        /// Custom shows only the interval description. Other intervals read "Every", then
        /// Frequency, then the description; a null Frequency leaves a gap.
        /// </summary>
        public string FrequencyDisplay
        {
            get
            {
                if (FrequencyInterval == Interval.Custom)
                {
                    return FrequencyInterval.Description();
                }
                return $"Every {Frequency} {FrequencyInterval.Description()}";
            }
        }

        [DataMember]
        public DateTime? ScheduledFirstDoseDate { get; set; }

        [DataMember]
        public bool? FirstDoseGiven { get; set; }

        [DataMember]
        public bool IsCompleted { get; set; }

        /// <summary>
        /// The milk period in hours: 3 days gives 72, 36 hours stays 36, and no period gives null.
        /// </summary>
        public int? MilkWithholdingHours
        {
            get
            {
                if (!MilkWithholdingInDays)
                {
                    return MilkWithholdingPeriod;
                }
                else if (MilkWithholdingPeriod == null)
                {
                    return null;
                }

                return MilkWithholdingPeriod.Value * 24;
            }
        }
        /// <summary>
        /// Rebuilt by HealthEvent.AdministerDosesGiven; holds the planned doses and their
        /// administered dates.
        /// </summary>
        [DataMember]
        public EnrolledTreatmentDTO Treatment { get; set; }
    }
}
