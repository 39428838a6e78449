/*
 * Rows for unassigned EIDs, and a variant that adds a Selected flag for list picking.
 */
namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class UnassignedEidWithReplacement
{
    public string Eid { get; set; }
    public string BirthId { get; set; }
    public string AnimalGroupBPNumber { get; set; }
    /// <summary>
    /// Marks whether the EID is a replacement.
    /// </summary>
    public bool Replacement { get; set; }
}

public class NaitOnlyUnassignedEidWithReplacement : UnassignedEidWithReplacement
{
    public bool Selected { get; set; }
}
