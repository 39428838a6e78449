/*
 * A recent activity entry that gathers event ids under one date, type, user, source and submission
 * type, and also records the first occurrence time.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
public class RecentActivitySummary
{
    public DateTimeOffset ActivityDate { get; set; }
    public DateTimeOffset FirstOccurenceTime { get; set; }
    public RecentActivityLandingPageType ActivityType { get; set; }
    public string UserName { get; set; }
    public string Source { get; set; }
    public string SubmissionType { get; set; }
    public List<Guid> EventIds { get; set; }

    public RecentActivitySummary() { }
    public RecentActivitySummary(RecentActivitySummary original)
    {
        ActivityDate = original.ActivityDate;
        FirstOccurenceTime = original.FirstOccurenceTime;
        ActivityType = original.ActivityType;
        UserName = original.UserName;
        Source = original.Source;
        SubmissionType = original.SubmissionType;
        // Assigns the same list rather than copying it, so adding or removing ids through either
        // summary changes both.
        EventIds = original.EventIds;
    }
}
