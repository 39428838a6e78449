/*
 * SQLite-mapped treatment preset keyed by Guid, holding diagnosis and treatment codes, dose
 * details, frequency, withholding periods, who gives it and when it was last used.
 */
using System;
using SQLite;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class CommonTreatment
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DiagnosisCode { get; set; }
        public string TreatmentCode { get; set; }
        /// <summary>
        /// Dose, frequency and withholding fields are nullable, so a preset may leave any of them
        /// unset.
        /// </summary>
        public int? NumberOfDoses { get; set; }
        public decimal? DoseAmount { get; set; }
        public DosageUnits? DoseUnit { get; set; }
        public Interval FrequencyInterval { get; set; }
        public int? Frequency { get; set; }
        public int? MilkWithholdingPeriod { get; set; }
        public bool MilkWitholdingInDays { get; set; }
        public int? MeatWithholdingPeriod { get; set; }
        public string GivenBy { get; set; }
        public DateTime LastUsed { get; set; }
    }
}
