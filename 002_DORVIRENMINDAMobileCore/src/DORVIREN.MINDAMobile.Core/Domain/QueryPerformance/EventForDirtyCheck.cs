/*
 * Two row shapes with identical fields that pair an id and event date with the event data kept as
 * a raw string.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class EventForDirtyCheck
{
    public Guid Id { get; set; }
    public DateTime EventDate { get; set; }
    public string DataRaw { get; set; }
}

public class AssociatedCowForDirtyCheck
{
    public Guid Id { get; set; }
    public DateTime EventDate { get; set; }
    public string DataRaw { get; set; }
}
