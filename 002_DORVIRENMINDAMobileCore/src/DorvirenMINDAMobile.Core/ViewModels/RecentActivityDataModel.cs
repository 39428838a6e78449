/*
 * Turns one RecentActivityData record into the values shown in a recent-activity row: the event
 * id, date, animal identifier and extra data rows, all chosen by the activity type and the
 * reference data.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Utilities;
using static DORVIREN.MINDAMobile.Core.Utilities.HoldingPenEventHelper;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class RecentActivityDataModel
{
    public const int NaitOnlyFeederCalfSaleDateIndex = 1;
    public const string NaitOnlyFeederCalfSaleDateLabel = "Sale date";

    public Guid EventId { get; set; }
    public string AnimalIdentifier { get; set; }
    public DateTime? EventDate { get; set; }
    public List<HoldingPenEventDataRow> ExtraDataRows { get; set; }

    /// <summary>
    /// Leaves every property at its default, with ExtraDataRows and AnimalIdentifier null.
    /// </summary>
    public RecentActivityDataModel() { }
    public RecentActivityDataModel(RecentActivityData recentActivityData, RecentActivityLandingPageType activityType, EventSummaryReferenceData referenceData)
    {
        EventId = recentActivityData.ActivityId;
        EventDate = recentActivityData.GetEventDate();
        // Only an exactly empty PreferredId switches to the identifier chosen by
        // GetMissingAnimalIdentifier for the activity type.
        AnimalIdentifier = recentActivityData.PreferredId == "" ? recentActivityData.GetMissingAnimalIdentifier(activityType) : recentActivityData.PreferredId;
        ExtraDataRows = recentActivityData.GetRecentActivityDataRows(activityType, referenceData);
    }
}
