/*
 * Pairs a holding pen record id with a version number.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class HoldingPenIdAndVersion
{
    public Guid Id { get; set; }
    public int Version { get; set; }
}
