/*
 * Groups holding pen events by date and landing page type, counting animals from the approvable
 * map instead of storing the count separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class HoldingPenEventTypeSummary
{
    public DateTimeOffset EventDate { get; set; }
    public HoldingPenLandingPageType LandingPageType { get; set; }
    /// <summary>
    /// Equals the number of entries in EventApprovable, so adding or removing an event id changes
    /// it; with three keys the count is 3.
    /// </summary>
    public int AnimalCount => EventApprovable.Count();
    public int ErrorCount { get; set; }
    public int WarningCount { get; set; }
    public Dictionary<Guid, bool> EventApprovable { get; set; }

    public bool AnyProcessing { get; set; }

    public HoldingPenEventTypeSummary() { }
    public HoldingPenEventTypeSummary(HoldingPenEventTypeSummary original)
    {
        EventDate = original.EventDate;
        LandingPageType = original.LandingPageType;
        ErrorCount = original.ErrorCount;
        WarningCount = original.WarningCount;
        // Builds a new dictionary, so approval changes on the copy do not affect the original; the
        // original map must not be null.
        EventApprovable = original.EventApprovable.ToDictionary(x => x.Key, x => x.Value);
        AnyProcessing = original.AnyProcessing;
    }
}
