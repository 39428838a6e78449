/*
 * Stores one farm's name, owner, grazing targets, permissions, and download and farm-walk
 * timestamps as a table row. Unstored helpers add display text, an unsent-event count and whether
 * the data is stale.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class Farm
{
    [PrimaryKey]
    public int ID { get; set; }

    public string Name { get; set; }

    public string OwnerName { get; set; }

    [Ignore]
    public string DisplayName => Name + " - " + OwnerName;

    public int? PreGrazingTarget { get; set; }

    public int? PostGrazingTarget { get; set; }

    public DateTime LastDownloaded { get; set; }

    public bool HasAccess { get; set; }

    public bool RecordPermission { get; set; }

    public bool ViewPermission { get; set; }

    public DateTime LastContinuedFarmWalkDate { get; set; }

    public DateTime LastPromptedToContinueFarmWalk { get; set; }

    [Ignore]
    public string LastDownloadedDisplay
    {
        get
        {
            // An unset LastDownloaded keeps DateTime.MinValue, which shows as Never.
            if (LastDownloaded.Date == DateTime.MinValue)
                return "Last updated: Never";

            return "Last updated: " + LastDownloaded.GetDateTheWayEliLikesIt();
        }
    }

    [Ignore]
    public int UnsentEventsCount { get; set; }

    /// <summary>
    /// True once the last download is over eight hours old: nine hours ago gives true, seven gives
    /// false.
    /// </summary>
    [Ignore]
    public bool ShouldRefresh => LastDownloaded < DateTime.Now.AddHours(-8);
}
