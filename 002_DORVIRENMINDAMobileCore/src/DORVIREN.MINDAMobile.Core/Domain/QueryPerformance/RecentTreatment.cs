/*
 * Flat query row describing a treatment. The numeric fields are nullable, so a row with missing
 * values maps to null rather than zero, and PlannedDoseCount and PlannedDosesCount are separate
 * columns.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class RecentTreatment
{
    public DateTime CreatedDate { get; set; }
    public string TreatmentCode { get; set; }
    public string TreatmentDescription { get; set; }
    public decimal? DoseAmount { get; set; }

    public string DoseUnitOfMeasure { get; set; }
    public int? PlannedDoseCount { get; set; }

    public int? PlannedDosesCount { get; set; }

    public TimeSpan? PlannedDosesDiff { get; set; }
    public int? MilkWithholdingDuration { get; set; }

    public string MilkWithholdingUnitOfDuration { get; set; }
    public int? MeatWithholdingDays { get; set; }
}
