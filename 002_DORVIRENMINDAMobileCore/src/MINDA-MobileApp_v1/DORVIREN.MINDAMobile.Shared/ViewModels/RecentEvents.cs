/*
 * Builds display models for a mobile herd app: treatment summaries, animals under milk or meat
 * withholding, and the detail view of one heat event. RecentTreatmentViewModel is made from either
 * a HealthEvent or a RecentTreatment query row. Both paths end in one constructor that blanks
 * values treated as defaults, so equal treatments compare equal whatever their source. Merge then
 * folds several treatment models into one, keeping only the fields they share. The withholding
 * models copy animal identifiers and work out whether the animal returns at the morning or
 * afternoon milking. The heat event view model loads its event by id.
 */
using AutoMapper;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Immutable summary of one treatment use. A null field means "default" or "not known", so
    /// views can omit it.
    /// </summary>
    public class RecentTreatmentViewModel
    {
        public DateTime DateUsed { get; }
        public string TreatmentCode { get; }
        public decimal? DoseAmount { get; }
        public DosageUnits? DoseUnit { get; }
        public int? NumberOfDoses { get; }
        public int? Frequency { get; }
        public Interval? FrequencyInterval { get; }
        public int? MilkWithholdingPeriod { get; }
        public bool? MilkWithholdingInDays { get; }
        public int? MeatWithholdingPeriod { get; }
        public string TreatmentDescription { get; }

        public static RecentTreatmentViewModel Create(HealthEvent healthEvent)
        {
            var treatedata = healthEvent.Data;

            return new RecentTreatmentViewModel(
                healthEvent.EventDate,
                treatedata.TreatmentCode,
                treatedata.TreatmentDescription,
                treatedata.DoseAmount,
                treatedata.DoseUnitOfMeasure,
                treatedata.NumberOfDoses,
                treatedata.Frequency,
                treatedata.FrequencyInterval,
                treatedata.MilkWithholdingPeriod,
                treatedata.MilkWithholdingInDays,
                treatedata.MeatWithholdingPeriod);
        }

        /// <summary>
        /// Maps a query row to the model. Names and units arrive as strings and are matched here;
        /// values left at their defaults are blanked later by the constructor.
        /// </summary>
        public static RecentTreatmentViewModel Create(RecentTreatment hr)
        {
            // Finds the DosageUnits member whose name matches the unit text, ignoring case. With
            // no match, or a null unit, FirstOrDefault over the nullable sequence gives null.
            var doseUnit = EnumUtil.ToList<DosageUnits>().Cast<DosageUnits?>().FirstOrDefault(u => u.ToString().ToLowerInvariant() == hr.DoseUnitOfMeasure?.ToLowerInvariant());
            // A planned count of 0 means no count was recorded, so it becomes null rather than
            // zero doses.
            int? numberOfDoses = hr.PlannedDoseCount != 0 ? hr.PlannedDoseCount : null;
            int? frequency = null;
            Interval? interval = null;
            // A gap between doses only exists with at least two planned doses and a known
            // difference.
            if (hr.PlannedDosesCount >= 2 && hr.PlannedDosesDiff.HasValue)
            {
                var diff = hr.PlannedDosesDiff.Value;
                // Whole-day gaps are kept in days. A gap of 2 days gives 2 per Day, and minutes
                // are not checked, so 2 days 30 minutes also gives 2. A gap of 1 day 6 hours fails
                // the test and becomes 30 hours.
                if (diff.Days > 0 && diff.Hours == 0)
                {
                    frequency = diff.Days;
                    interval = Interval.Day;
                }
                else
                {
                    // Floor drops part hours, so 7.5 hours gives 7. A zero gap has Days of 0 and
                    // gives 0 per Hour.
                    frequency = (int)Math.Floor(diff.TotalHours);
                    interval = Interval.Hour;
                }
            }
            // True for any duration unit that contains "day" in any case, such as "Days". A null
            // unit gives false, which the constructor turns into null.
            bool milkWithholdingInDays = hr.MilkWithholdingUnitOfDuration?.ToLowerInvariant().Contains("day") == true;
            return new RecentTreatmentViewModel(hr.CreatedDate, hr.TreatmentCode, hr.TreatmentDescription, hr.DoseAmount,
                doseUnit, numberOfDoses, frequency, interval, hr.MilkWithholdingDuration, milkWithholdingInDays, hr.MeatWithholdingDays);
        }

        /// <summary>
        /// Maps default values to null so the two Create paths agree. TUBE as the unit, a single
        /// dose, a Day interval and a false milk-in-days flag are all stored as null.
        /// </summary>
        public RecentTreatmentViewModel(DateTime dateUsed, string treatmentCode, string treatmentDescription, decimal? doseAmount,
            DosageUnits? doseUnit, int? numberOfDoses, int? frequency, Interval? frequencyInterval, int? milkWithholdingPeriod,
            bool? milkWithholdingInDays, int? meatWithholdingPeriod)
        {
            DateUsed = dateUsed;
            TreatmentCode = treatmentCode;
            TreatmentDescription = treatmentDescription;
            DoseAmount = doseAmount;
            DoseUnit = doseUnit == DosageUnits.TUBE ? null : doseUnit;
            NumberOfDoses = numberOfDoses == 1 ? null : numberOfDoses;
            Frequency = frequency;
            FrequencyInterval = frequencyInterval == Interval.Day ? null : frequencyInterval;
            MilkWithholdingPeriod = milkWithholdingPeriod;
            MilkWithholdingInDays = milkWithholdingInDays == false ? null : milkWithholdingInDays;
            MeatWithholdingPeriod = meatWithholdingPeriod;
        }

        /// <summary>
        /// Combines two models into one, keeping each field only where both agree and setting it to
        /// null otherwise. The date always comes from a. The result goes back through the
        /// constructor, but its normalisation cannot bring back a field that was cleared. To merge
        /// a list, fold this over it.
        /// </summary>
        public static RecentTreatmentViewModel Merge(RecentTreatmentViewModel a, RecentTreatmentViewModel b) => new RecentTreatmentViewModel(
            a.DateUsed,
            (a.TreatmentCode == b.TreatmentCode) ? a.TreatmentCode : null,
            (a.TreatmentDescription == b.TreatmentDescription) ? a.TreatmentDescription : null,
            EqualityComparer<decimal?>.Default.Equals(a.DoseAmount, b.DoseAmount) ? a.DoseAmount : null,
            EqualityComparer<DosageUnits?>.Default.Equals(a.DoseUnit, b.DoseUnit) ? a.DoseUnit : null,
            EqualityComparer<int?>.Default.Equals(a.NumberOfDoses, b.NumberOfDoses) ? a.NumberOfDoses : null,
            EqualityComparer<int?>.Default.Equals(a.Frequency, b.Frequency) ? a.Frequency : null,
            EqualityComparer<Interval?>.Default.Equals(a.FrequencyInterval, b.FrequencyInterval) ? a.FrequencyInterval : null,
            EqualityComparer<int?>.Default.Equals(a.MilkWithholdingPeriod, b.MilkWithholdingPeriod) ? a.MilkWithholdingPeriod : null,
            EqualityComparer<bool?>.Default.Equals(a.MilkWithholdingInDays, b.MilkWithholdingInDays) ? a.MilkWithholdingInDays : null,
            EqualityComparer<int?>.Default.Equals(a.MeatWithholdingPeriod, b.MeatWithholdingPeriod) ? a.MeatWithholdingPeriod : null);

        /// <summary>
        /// Compares the date and every field except TreatmentDescription. Two uses that differ only
        /// in description are therefore equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var model = obj as RecentTreatmentViewModel;
            return model != null &&
                   DateUsed == model.DateUsed &&
                   TreatmentCode == model.TreatmentCode &&
                   EqualityComparer<decimal?>.Default.Equals(DoseAmount, model.DoseAmount) &&
                   EqualityComparer<DosageUnits?>.Default.Equals(DoseUnit, model.DoseUnit) &&
                   EqualityComparer<int?>.Default.Equals(NumberOfDoses, model.NumberOfDoses) &&
                   EqualityComparer<int?>.Default.Equals(Frequency, model.Frequency) &&
                   EqualityComparer<Interval?>.Default.Equals(FrequencyInterval, model.FrequencyInterval) &&
                   EqualityComparer<int?>.Default.Equals(MilkWithholdingPeriod, model.MilkWithholdingPeriod) &&
                   EqualityComparer<bool?>.Default.Equals(MilkWithholdingInDays, model.MilkWithholdingInDays) &&
                   EqualityComparer<int?>.Default.Equals(MeatWithholdingPeriod, model.MeatWithholdingPeriod);
        }

        /// <summary>
        /// Uses the same fields as Equals, leaving out TreatmentDescription, so equal models hash
        /// alike. The arithmetic may overflow and wrap, which is harmless here.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 434636251;
            hashCode = hashCode * -1521134295 + DateUsed.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(TreatmentCode);
            hashCode = hashCode * -1521134295 + EqualityComparer<decimal?>.Default.GetHashCode(DoseAmount);
            hashCode = hashCode * -1521134295 + EqualityComparer<DosageUnits?>.Default.GetHashCode(DoseUnit);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(NumberOfDoses);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Frequency);
            hashCode = hashCode * -1521134295 + EqualityComparer<Interval?>.Default.GetHashCode(FrequencyInterval);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(MilkWithholdingPeriod);
            hashCode = hashCode * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(MilkWithholdingInDays);
            hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(MeatWithholdingPeriod);
            return hashCode;
        }
    }

    /// <summary>
    /// Identifiers and withholding end time for an animal shown in a withholding list. The
    /// subclasses set PrimaryIdentifier; the AnimalWithIds constructor leaves it null.
    /// </summary>
    public class WithholdingAnimalModel
    {
        public string BirthId { get; set; }
        public string EId { get; set; }
        public string AhbId { get; set; }
        public int AnimalKey { get; set; }

        public string PrimaryIdentifier { get; set; }

        /// <summary>
        /// Takes the first non-null id in the order BirthId, AhbId, EId. It is null when all three
        /// are null.
        /// </summary>
        public string SecondaryIdentifier => BirthId ?? AhbId ?? EId;
        public DateTime WithholdingTime { get; set; }

        public WithholdingAnimalModel(Domain.QueryPerformanceModels.AnimalWithIds animal, DateTime withholdingTime)
        {
            AnimalKey = animal.AnimalKey;
            BirthId = animal.BirthId;
            EId = animal.EId;
            AhbId = animal.AhbId;
            WithholdingTime = withholdingTime;
        }
        public WithholdingAnimalModel(Domain.Model.Animal animal, DateTime withholdingTime)
        {
            AnimalKey = animal.AnimalKey;
            BirthId = animal.BirthId;
            EId = animal.EId;
            AhbId = animal.AhbId;
            PrimaryIdentifier = animal.ManagementNumber.ToString() ?? string.Empty;
            WithholdingTime = withholdingTime;
        }
    }

    public class MilkWithholdingAnimalModel : WithholdingAnimalModel
    {
        public bool IsDry { get; set; }
        public bool IsPM { get; set; }
        /// <summary>
        /// IsPM is true from local noon onward. For example, a 13:00 local end time counts as the
        /// afternoon milking.
        /// </summary>
        public MilkWithholdingAnimalModel(Animal animal, DateTime withholdingTime, bool isDry = false) : base(animal, withholdingTime)
        {
            IsDry = isDry;
            IsPM = withholdingTime.ToLocalTime().Hour >= 12;
        }
        public MilkWithholdingAnimalModel(MilkWitholdingAnimal animal, DateTime withholdingTime, bool isDry = false) : base(animal, withholdingTime)
        {
            IsDry = isDry;
            // A stored time of day takes precedence: exactly "PM" gives true and any other
            // non-null text, even "pm", gives false. Only when it is null does the local hour
            // decide.
            IsPM = animal.ReturnToVatDateTimeOfDay?.Equals("PM") ?? withholdingTime.ToLocalTime().Hour >= 12;
            PrimaryIdentifier = animal.ManagementNumber.ToString() ?? string.Empty;
        }
    }

    public class MeatWithholdingAnimalModel : WithholdingAnimalModel
    {

        /// <summary>
        /// The base constructor copies the identifiers and time. The management number becomes the
        /// primary identifier.
        /// </summary>
        public MeatWithholdingAnimalModel(MeatWithholdingAnimal animal, DateTime withholdingTime) : base(animal, withholdingTime)
        {
            PrimaryIdentifier = animal.ManagementNumber.ToString() ?? string.Empty;
        }
    }

    /// <summary>
    /// Shows one heat event and the cows linked to it. It is filled by Initialise, not by the
    /// constructor.
    /// </summary>
    public class ExpandRecentHeatEventViewModel
    {
        private DataContext _dataContext;

        private HeatEvent _event;

        public RecentHeatModel EventModel { get; private set; }

        /// <summary>
        /// Reads _event directly, so using it before Initialise throws a NullReferenceException.
        /// </summary>
        public List<Core.Domain.AssociatedCow> Animals => _event.AssociatedAnimals;

        public ExpandRecentHeatEventViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// Loads the event and builds EventModel from it. Call this once before binding; calling it
        /// again replaces both values.
        /// </summary>
        public void Initialise(Guid eventId)
        {
            _event = _dataContext.AnimalEvents.GetEventById<HeatEvent>(eventId);
            EventModel = new RecentHeatModel(_event);
        }
    }
}
