/*
 * Converts a HealthEvent into a serializable health-plan record, along with the plain
 * data-contract types that this record nests. The constructor hands the event and cow to the base
 * class, then CopyValuesFromEvent maps the return-to-vat time, diagnosis, body-part flags,
 * treatment and planned doses, completion, separation, withholding periods and giver. A treatment
 * is built fresh, with generated dose ids, when the event has a treatment code but no planned
 * doses. Otherwise an existing treatment is reused as stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HealthPlanEventDTO : AnimalEventDTO
    {
        [DataMember]
        public bool IsComplete { get; set; }
        
        [DataMember]
        public SeparationDTO Separate { get; set; }

        [DataMember]
        public string ConditionCode { get; set; }

        [DataMember]
        public AffectedBodyPartDTO AffectedBodyPart { get; set; }

        [DataMember]
        public EnrolledTreatmentDTO Treatment { get; set; }

        [DataMember]
        public DateTime? ReturnToVatDate { get; set; }
        
        [DataMember]
        public string ReturnToVatTimeOfDay { get; set; }
        
        [DataMember]
        public int? VetRecommendedMeatWithholdDays { get; set; }
        
        [DataMember]
        public DurationTypeDTO VetRecommendedMilkWithhold { get; set; }

        [DataMember]
        public string GivenBy { get; set; }

        /// <summary>
        /// The base constructor runs first, so the health-specific values copied here are added on
        /// top of what the base set.
        /// </summary>
        public HealthPlanEventDTO(HealthEvent healthEvent, AssociatedCow associatedCow) : base(healthEvent, associatedCow)
        {
            CopyValuesFromEvent(healthEvent);
        }

        /// <summary>
        /// Members that are set only inside a branch keep their previous values when the branch is
        /// skipped, which matters if this is called again on an existing instance.
        /// </summary>
        public void CopyValuesFromEvent(HealthEvent healthEvent)
        {
            //set return to vat date, delivered as date (ends with a Z)
            var returnToVatDate = healthEvent.CalculateReturnToVatDate();
            if (returnToVatDate.HasValue)
            {
                // The calculated value is treated as local time and converted, so a 07:00 local
                // value in a UTC+10 zone becomes 21:00 UTC on the previous day.
                ReturnToVatDate = DateTime.SpecifyKind(returnToVatDate.Value, DateTimeKind.Local).ToUniversalTime();
                // The "tt" format yields the current culture's AM/PM designator, and upper-casing
                // plus removing dots turns "a.m." into "AM".
                ReturnToVatTimeOfDay = returnToVatDate.Value.ToString("tt").ToUpper().Replace(".", ""); ;
            }

            ConditionCode = healthEvent.Data.DiagnosisCode;
            AffectedBodyPart = new AffectedBodyPartDTO(healthEvent.Data.IsLFAffected, healthEvent.Data.IsRFAffected, healthEvent.Data.IsLRAffected, healthEvent.Data.IsRRAffected);

            // A new treatment is built only when a code exists and there are no stored planned
            // doses. If there is no code, Treatment stays unset.
            if (!string.IsNullOrEmpty(healthEvent.Data.TreatmentCode) &&
                 (healthEvent.Data.Treatment == null || healthEvent.Data.Treatment.PlannedDoses == null))
            {
                Treatment = new EnrolledTreatmentDTO
                {
                    ProductCode = healthEvent.Data.TreatmentCode,
                    Dose = !healthEvent.Data.DoseAmount.HasValue ? null : new DoseTypeDTO
                        {
                            AmountPerDose = healthEvent.Data.DoseAmount.Value,
                            DoseUnitOfMeasure = healthEvent.Data.DoseUnitOfMeasure.ToString()
                        },
                    PlannedDoses = new List<HealthPlanEventPlannedDoseDTO>()
                };

                foreach (DateTime plannedTime in healthEvent.GetPlannedDoseTimes())
                {
                    // Every dose gets a freshly generated id, so each call produces different ids
                    // for the same schedule.
                    Treatment.PlannedDoses.Add(new HealthPlanEventPlannedDoseDTO
                    {
                        DateTime = plannedTime.ToUniversalTime(),
                        PlannedDoseId = Guid.NewGuid()
                    });
                }

                foreach (var givenDoseTime in healthEvent.GetPlannedDosesThatAreAbleToBeGiven())
                {
                    // Doses are matched by exact DateTime equality against the UTC-converted
                    // planned times. Only the first match is used, and a given time with no match
                    // is silently skipped.
                    var matchingDose = Treatment.PlannedDoses
                    .Where(x => x.DateTime.Value == givenDoseTime)
                    .FirstOrDefault();

                    if (matchingDose != null)
                    {
                        // A givable dose is recorded as administered at its planned time rather
                        // than at an actual administration time.
                        matchingDose.DateAdministered = matchingDose.DateTime.Value.ToUniversalTime();
                        matchingDose.Source = "Mobile";
                    }
                }
            }
            else if (!string.IsNullOrEmpty(healthEvent.Data.TreatmentCode))
            {
                // When stored planned doses exist, the event's own treatment object is reused as
                // is, including whatever Summary it holds.
                Treatment = healthEvent.Data.Treatment;
            }
 
            IsComplete = healthEvent.Data.IsCompleted;
            // The separation date is the event date only when the animal is separated, and null
            // otherwise.
            Separate = new SeparationDTO
            {
                AnimalSeparated = healthEvent.Data.IsSeparated,
                DateAnimalSeparated = healthEvent.Data.IsSeparated ? healthEvent.EventDate : (DateTime?)null
            };

            VetRecommendedMeatWithholdDays = healthEvent.Data.MeatWithholdingPeriod;

            // The unit is chosen by a flag, so a period of 48 with MilkWithholdingInDays false
            // becomes Duration 48, UnitOfDuration "Hour".
            if (healthEvent.Data.MilkWithholdingPeriod.HasValue)
            {
                VetRecommendedMilkWithhold = new DurationTypeDTO
                {
                    Duration = healthEvent.Data.MilkWithholdingPeriod.Value,
                    UnitOfDuration = healthEvent.Data.MilkWithholdingInDays ? Interval.Day.ToString() : Interval.Hour.ToString()
                };
            }

            // An empty or null giver leaves GivenBy untouched instead of clearing it.
            if (!string.IsNullOrEmpty(healthEvent.Data.GivenBy))
            {
                GivenBy = healthEvent.Data.GivenBy;
            }
        }

        /// <summary>
        /// Leaves every member at its default, with Treatment, Separate and the other references
        /// null.
        /// </summary>
        public HealthPlanEventDTO()
        {
        }
    }

    [DataContract]
    public class EnrolledTreatmentDTO
    {
        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public DoseTypeDTO Dose { get; set; }
        
        [DataMember]
        public List<HealthPlanEventPlannedDoseDTO> PlannedDoses { get; set; }

        [DataMember]
        public TreatmentSummaryDTO Summary { get; set; }
    }

    [DataContract]
    public class TreatmentSummaryDTO
    {
        [DataMember]
        public int AppliedDoseCount { get; set; }
    }

    [DataContract]
    public class DoseTypeDTO
    {
        [DataMember]
        public decimal AmountPerDose { get; set; }
        
        [DataMember]
        public string DoseUnitOfMeasure { get; set; }
    }

    [DataContract]
    public class DateAndTimeSessionDTO
    {
        [DataMember]
        public DateTime? Date { get; set; }
        
        [DataMember]
        public string Time { get; set; }
    }

    /// <summary>
    /// DateAdministered and Source are filled only for doses that the event reports as able to be
    /// given.
    /// </summary>
    [DataContract]
    public class HealthPlanEventPlannedDoseDTO
    {
        [DataMember]
        public Guid? PlannedDoseId { get; set; }
        
        [DataMember]
        public DateTime? DateTime { get; set; }

        [DataMember]
        public DateTime? DateAdministered { get; set; }

        [DataMember]
        public string Source { get; set; }
    }

    [DataContract]
    public class DurationTypeDTO
    {
        [DataMember]
        public int Duration { get; set; }

        [DataMember]
        public string UnitOfDuration { get; set; }
    }

    [DataContract]
    public class SeparationDTO
    {
        [DataMember]
        public bool AnimalSeparated { get; set; }
        
        [DataMember]
        public DateTime? DateAnimalSeparated { get; set; }
    }
}
