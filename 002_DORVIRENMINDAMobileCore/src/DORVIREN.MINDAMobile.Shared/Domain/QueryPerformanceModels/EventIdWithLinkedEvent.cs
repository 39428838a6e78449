/*
 * Adds a LinkingEventId Guid to the NaitOnlyEvent fields.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class NaitOnlyEventIdWithLinkedEvent: NaitOnlyEvent
{
    public Guid LinkingEventId { get; set; }
}
