/*
 * Pairs a group id with its animal count.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class GroupAnimalCount
{
    public Guid GroupId { get; set; }
    public int Count { get; set; }
}
