/*
 * Row shape for a calving schedule entry whose two identifier properties are computed and marked
 * Ignore, so SQLite does not map them to columns.
 */
using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class CalvingScheduleAnimal
{
    public int AnimalKey { get; set; }
    public DateTime Date { get; set; }
    public bool CalvedIndicator { get; set; }

    public string BirthId { get; set; }
    public string EId { get; set; }
    public string AhbId { get; set; }

    public int? ManagementNumber { get; set; }

    /// <summary>
    /// For example, ManagementNumber 42 gives "42"; when it is null the value falls back to
    /// SecondaryIdentifier.
    /// </summary>
    [Ignore]
    public string PrimaryIdentifier => ManagementNumber?.ToString() ?? SecondaryIdentifier;

    /// <summary>
    /// Takes the first non-null of BirthId, AhbId and EId, and is null when all three are null.
    /// </summary>
    [Ignore]
    public string SecondaryIdentifier => BirthId ?? AhbId ?? EId;

    public bool IsDueDateBasedOnAgedPregnancyDiagnosis { get; set; }
}
