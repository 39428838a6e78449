using System;
using static DORVIREN.MINDAMobile.Core.Utilities.StringUtils;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
public class HoldingPenEventForSummary
{
    public bool IsProcessing { get; set; }
    public Guid EventId { get; set; }
    public DateTimeOffset EventDate { get; set; }
    public bool HasError { get; set; }
    public bool HasWarning { get; set; }
    public HoldingPenLandingPageType LandingPageType { get; set; }
}
