/*
 * A HoldingPenEvent row extended with the event id and date, processing state, error and warning
 * flags and its landing page type.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
public class HoldingPenEventForSummary : HoldingPenEvent
{
    public bool IsProcessing { get; set; }
    public Guid EventId { get; set; }
    public DateTimeOffset EventDate { get; set; }
    public bool HasError { get; set; }
    public bool HasWarning { get; set; }
    public HoldingPenLandingPageType LandingPageType { get; set; }
}
