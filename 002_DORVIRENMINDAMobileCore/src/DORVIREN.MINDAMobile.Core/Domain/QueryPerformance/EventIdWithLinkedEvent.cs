/*
 * Adds a LinkingEventId Guid to the AnimalEvent fields.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class EventIdWithLinkedEvent : AnimalEvent
{
    public Guid LinkingEventId { get; set; }
}
