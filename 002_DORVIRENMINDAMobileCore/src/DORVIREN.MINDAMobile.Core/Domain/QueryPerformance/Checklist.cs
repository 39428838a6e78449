/*
 * Query row shapes keyed by checklist id, one carrying animal and checked counts and the other the
 * latest item modification date.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class ChecklistAnimalCount
{
    public Guid ChecklistId { get; set; } 
    public int AnimalCount { get; set; }
    public int CheckedCount { get; set; }
}


public class ChecklistLastModifiedItemDate
{
    public Guid ChecklistId { get; set; }
    public DateTime? LastModifiedItemDate { get; set; }
}
