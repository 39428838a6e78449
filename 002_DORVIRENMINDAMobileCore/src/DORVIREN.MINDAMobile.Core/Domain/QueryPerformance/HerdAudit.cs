/*
 * Query row shapes keyed by herd audit id, holding an animal count or a nullable latest item
 * modification date.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class HerdAuditAnimalCount
{
    public Guid HerdAuditId { get; set; } 
    public int AnimalCount { get; set; }
}


public class HerdAuditLastModifiedItemDate
{
    public Guid HerdAuditId { get; set; }
    public DateTime? LastModifiedItemDate { get; set; }
}
