/*
 * A row holding only a holding pen id.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class HoldingPenId
{
    public Guid Id { get; set; }
}
