/*
 * Models a health event (a diagnosis and a treatment) on animals and turns its dosing fields into
 * a schedule of dose times. GetPlannedDoseTimes builds that schedule, and the methods for due
 * doses, administering and return-to-vat either call it or repeat its step logic.
 * AdministerAllAvailableDoses counts the doses due by today and passes that count to
 * AdministerDosesGiven. AdministerDosesGiven rebuilds Data.Treatment from scratch and marks those
 * doses as given. CopyFrom and MatchesForBatchingEvents work over much the same set of Data
 * fields: one copies them to a new event, the other tests them for equality when grouping events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    public class HealthEvent : AnimalEventBase<HealthEventData>
    {
        /// <summary>
        /// Builds a new event with a fresh Id from the header fields and the Data fields listed
        /// below. UsedCommonTreatment and any field not listed keeps its default. With
        /// includeAnimals, each associated animal is copied with a new Id that points at the new
        /// event; otherwise the list stays empty. With includeQuarters, the four affected flags are
        /// copied; otherwise they stay false.
        /// </summary>
        public static HealthEvent CopyFrom(HealthEvent original, bool includeQuarters=false, bool includeAnimals=false)
        {
            var newEvent = new HealthEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = original.CreatedDate,
                EventDate = original.EventDate,
                EventType = original.EventType,
                Status = original.Status,
                AnimalGroupBPNumber = original.AnimalGroupBPNumber
            };
            // Always set, so callers can add animals to the copy even when includeAnimals is
            // false.
            newEvent.AssociatedAnimals = new List<AssociatedCow>();

            if (includeAnimals)
            {
                // copy associated
                foreach (AssociatedCow ac in original.AssociatedAnimals)
                {
                    // A new Id and EventID make each copied association a distinct entry linked to
                    // the copy rather than to the original.
                    AssociatedCow newAssoc = new AssociatedCow(ac)
                    {
                        Id = Guid.NewGuid(),
                        EventID = newEvent.Id
                    };
                    newEvent.AssociatedAnimals.Add(newAssoc);
                }
            }
            newEvent.Data.DiagnosisCode = original.Data.DiagnosisCode;
            newEvent.Data.DiagnosisDescription = original.Data.DiagnosisDescription;
            newEvent.Data.TreatmentCode = original.Data.TreatmentCode;
            newEvent.Data.TreatmentDescription = original.Data.TreatmentDescription;
            newEvent.Data.NumberOfDoses = original.Data.NumberOfDoses;
            newEvent.Data.DoseAmount = original.Data.DoseAmount;
            newEvent.Data.DoseUnitOfMeasure = original.Data.DoseUnitOfMeasure;
            newEvent.Data.IsSeparated = original.Data.IsSeparated;
            newEvent.Data.MilkWithholdingPeriod = original.Data.MilkWithholdingPeriod;
            newEvent.Data.MilkWithholdingInDays = original.Data.MilkWithholdingInDays;
            newEvent.Data.MeatWithholdingPeriod = original.Data.MeatWithholdingPeriod;
            newEvent.Data.Frequency = original.Data.Frequency;
            newEvent.Data.FrequencyInterval = original.Data.FrequencyInterval;
            newEvent.Data.ScheduledFirstDoseDate = original.Data.ScheduledFirstDoseDate;
            newEvent.Data.FirstDoseGiven = original.Data.FirstDoseGiven;
            newEvent.Data.IsCompleted = original.Data.IsCompleted;

            newEvent.Data.Treatment = original.Data.Treatment;
            newEvent.Data.GivenBy = original.Data.GivenBy;

            if (includeQuarters)
            {
                newEvent.Data.IsLFAffected = original.Data.IsLFAffected;
                newEvent.Data.IsRFAffected = original.Data.IsRFAffected;
                newEvent.Data.IsLRAffected = original.Data.IsLRAffected;
                newEvent.Data.IsRRAffected = original.Data.IsRRAffected;
            }

            return newEvent;
        }


        /// <summary>
        /// True when no treatment code is set, whether it is null or empty.
        /// </summary>
        public bool IsDiagnosisOnly
        {
            get
            {
                return string.IsNullOrEmpty(Data.TreatmentCode);
            }
        }

        /// <summary>
        /// Returns one time per dose, starting at ScheduledFirstDoseDate. Doses step by Frequency
        /// hours when FrequencyInterval is Hour, and by Frequency days of 24 hours otherwise. For
        /// example, a first dose at 08:00 with Frequency 12 in hours and 3 doses gives 08:00, 20:00
        /// and 08:00 the next day. The list is empty with no first dose date, or when NumberOfDoses
        /// is null or zero. With no Frequency, every dose falls on the first dose time.
        /// </summary>
        public List<DateTime> GetPlannedDoseTimes()
        {
            List<DateTime> doses = new List<DateTime>();
            if (Data.ScheduledFirstDoseDate.HasValue)
            {
                for (int i = 0; i < Data.NumberOfDoses; i++)
                {
                    DateTime nextDose = Data.ScheduledFirstDoseDate.Value;
                    if (Data.Frequency != null)
                    {
                        int intervalMultiplier = (Data.FrequencyInterval == Interval.Hour ? 1 : 24);
                        nextDose = nextDose.AddHours(i * (Data.Frequency.Value * intervalMultiplier));
                    }
                    doses.Add(nextDose);
                }
            }
            return doses;
        }

        /// <summary>
        /// Uses the same schedule as GetPlannedDoseTimes, but only once the first dose is marked
        /// given, and only for doses dated today or earlier. The results are converted to UTC so
        /// they compare equal to the planned dose times that AdministerDosesGiven stores.
        /// </summary>
        public List<DateTime> GetPlannedDosesThatAreAbleToBeGiven()
        {
            List<DateTime> doses = new List<DateTime>();
            if (Data.ScheduledFirstDoseDate.HasValue)
            {
                if (Data.FirstDoseGiven != null && Data.FirstDoseGiven.Value)
                {
                    for (int i = 0; i < Data.NumberOfDoses; i++)
                    {
                        DateTime nextDose = Data.ScheduledFirstDoseDate.Value;
                        if (Data.Frequency != null)
                        {
                            int intervalMultiplier = (Data.FrequencyInterval == Interval.Hour ? 1 : 24);
                            nextDose = nextDose.AddHours(i * (Data.Frequency.Value * intervalMultiplier));
                        }
                        // Compares dates only, so a dose due later today still counts as able to
                        // be given.
                        if (nextDose.Date <= DateTime.Today)
                        {
                            doses.Add(nextDose.ToUniversalTime());
                        }
                    }
                }
            }
            return doses;
        }

        /// <summary>
        /// Reads the stored treatment, not the schedule. Returns the administered dates of the
        /// planned doses that have one. Returns an empty list when there is no first dose date,
        /// when the first dose is not marked given, or when no treatment exists.
        /// </summary>
        public List<DateTime> GetAdministeredPlannedDoses()
        {
            List<DateTime> doses = new List<DateTime>();
            if (Data.ScheduledFirstDoseDate.HasValue)
            {
                if (Data.FirstDoseGiven != null && Data.FirstDoseGiven.Value)
                {
                    if (Data.Treatment != null)
                    {
                        return Data.Treatment.PlannedDoses.Where(x => x.DateAdministered != null).Select(x => x.DateAdministered.Value).ToList();
                    }
                }
            }
            return doses;
        }

        /// <summary>
        /// True only when a treatment exists, it holds as many planned doses as NumberOfDoses, and
        /// every one has an administered date. A missing or empty list, or a count mismatch such as
        /// 3 stored doses with NumberOfDoses 4, gives false.
        /// </summary>
        public bool HasGivenAllDoses()
        {
            if (Data.Treatment != null
             && Data.Treatment.PlannedDoses != null
             && Data.Treatment.PlannedDoses.Any()
             && Data.Treatment.PlannedDoses.Count == Data.NumberOfDoses)
            {
                return Data.Treatment.PlannedDoses.All(x => x.DateAdministered != null);
            }
            return false;
        }

        /// <summary>
        /// Marks every dose due up to today as given by passing their count to
        /// AdministerDosesGiven.
        /// </summary>
        public void AdministerAllAvailableDoses()
        {
            List<DateTime> plannedDoses = GetPlannedDosesThatAreAbleToBeGiven();
            int dosesToGive = plannedDoses.Count();
            AdministerDosesGiven(dosesToGive);
        }

        /// <summary>
        /// Replaces Data.Treatment with a newly built treatment. Its planned doses are the full
        /// schedule with fresh PlannedDoseIds, and the first dosesGivenAmount doses due by today
        /// are marked as administered. dosesGivenAmount must not exceed the due count, since
        /// indexing past it throws ArgumentOutOfRangeException; zero marks none. Administered dates
        /// held in the old treatment are not carried over.
        /// </summary>
        public void AdministerDosesGiven(int dosesGivenAmount)
        {
            // Create treatment object
            var treatment = new EnrolledTreatmentDTO();
            treatment.ProductCode = Data.TreatmentCode;
            if (Data.DoseAmount != null)
            {
                treatment.Dose = new DoseTypeDTO
                {
                    AmountPerDose = Data.DoseAmount.Value,
                    DoseUnitOfMeasure = Data.DoseUnitOfMeasure.ToString()
                };
            }

            // Create all planned doses ahead of time
            treatment.PlannedDoses = new List<HealthPlanEventPlannedDoseDTO>();
            foreach (DateTime plannedDose in GetPlannedDoseTimes())
            {
                // Stored in UTC so that equality with the UTC times from
                // GetPlannedDosesThatAreAbleToBeGiven finds the matching dose.
                treatment.PlannedDoses.Add(new HealthPlanEventPlannedDoseDTO { DateTime = plannedDose.ToUniversalTime(), PlannedDoseId = Guid.NewGuid() });
            }

            // Set date administered for the doses we have now given
            var availableDoses = GetPlannedDosesThatAreAbleToBeGiven();
            for (int i = 0; i < dosesGivenAmount; i++)
            {
                var givenDoseTime = availableDoses[i];

                var matchingDose = treatment.PlannedDoses.Where(x => x.DateTime.Value == givenDoseTime).FirstOrDefault();
                if (matchingDose != null)
                {
                    // The administered time recorded is the planned dose time, not the current
                    // time.
                    matchingDose.DateAdministered = matchingDose.DateTime.Value.ToUniversalTime();
                    matchingDose.Source = "Mobile";
                }
            }

            // Save treatment to Event object
            Data.Treatment = treatment;
            // Called only after Data.Treatment has been replaced with the new treatment.
            this.UpdateData();
        }

        /// <summary>
        /// Two events batch together only when all of these dosing, withholding, schedule and
        /// GivenBy fields are equal. Descriptions, quarter flags, Treatment and header fields are
        /// not compared. A null event never matches.
        /// </summary>
        public bool MatchesForBatchingEvents(HealthEvent newEvent)
        {
            if (newEvent != null
                && Data.DiagnosisCode == newEvent.Data.DiagnosisCode
                && Data.TreatmentCode == newEvent.Data.TreatmentCode
                && Data.NumberOfDoses == newEvent.Data.NumberOfDoses
                && Data.DoseAmount == newEvent.Data.DoseAmount
                && Data.DoseUnitOfMeasure == newEvent.Data.DoseUnitOfMeasure
                && Data.IsSeparated == newEvent.Data.IsSeparated
                && Data.MilkWithholdingPeriod == newEvent.Data.MilkWithholdingPeriod
                && Data.MilkWithholdingInDays == newEvent.Data.MilkWithholdingInDays
                && Data.MeatWithholdingPeriod == newEvent.Data.MeatWithholdingPeriod
                && Data.Frequency == newEvent.Data.Frequency
                && Data.FrequencyInterval == newEvent.Data.FrequencyInterval
                && Data.ScheduledFirstDoseDate == newEvent.Data.ScheduledFirstDoseDate
                && Data.FirstDoseGiven == newEvent.Data.FirstDoseGiven
                && Data.IsCompleted == newEvent.Data.IsCompleted
                && Data.GivenBy == newEvent.Data.GivenBy)
                return true;
            else
                return false;
        }

        public DateTime? CalculateReturnToVatDate()
        {
            return CalculateReturnToVatDate(Data.MilkWithholdingPeriod, Data.MilkWithholdingInDays);
        }
        /// <summary>
        /// Adds the milk withholding period to the last planned dose time, counting the period in
        /// hours or in days of 24 hours. For example, a last dose at 08:00 with a period of 3 in
        /// days gives 08:00 three days (72 hours) later. Returns null when there is no period or no
        /// planned dose. The parameterless overload passes this event's own withholding fields.
        /// </summary>
        public DateTime? CalculateReturnToVatDate(int? milkWithholdingPeriod, bool milkWithholdingInDays)
        {
            // The cast to nullable makes LastOrDefault give null on an empty schedule rather than
            // DateTime.MinValue.
            DateTime? latestDoseDate = GetPlannedDoseTimes().Select(x => (DateTime?)x).LastOrDefault();

            if(milkWithholdingPeriod == null)
            {
                return null;
            }

            int hoursPerUnit = milkWithholdingInDays ? 24 : 1;

            if (latestDoseDate == null)
            {
                return null;
            }

            return latestDoseDate.Value.AddHours(milkWithholdingPeriod.Value * hoursPerUnit);
        }


        // Identifier indicating what type of health event this was
        public bool UsedCommonTreatment { get; set; }
    }
}
