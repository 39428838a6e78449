/*
 * A single recent activity row with its date, type, user, source and submission type, plus a
 * constructor that copies all six fields from another instance.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
public class RecentActivityEvent
{
    public DateTimeOffset ActivityDate { get; set; }
    public RecentActivityLandingPageType ActivityType { get; set; }
    public string UserName { get; set; }
    public string Source { get; set; }
    public string SubmissionType { get; set; }
    public Guid Id { get; set; }

    public RecentActivityEvent() { }
    /// <summary>
    /// All fields are values or strings, so the copy shares no mutable state with the original.
    /// </summary>
    public RecentActivityEvent(RecentActivityEvent original)
    {
        ActivityDate = original.ActivityDate;
        ActivityType = original.ActivityType;
        UserName = original.UserName;
        Source = original.Source;
        SubmissionType = original.SubmissionType;
        Id = original.Id;
    }
}
