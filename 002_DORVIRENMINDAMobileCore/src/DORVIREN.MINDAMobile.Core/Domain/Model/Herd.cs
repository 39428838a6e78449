/*
 * Stores one row per herd, keyed by its BP number, with the user's permissions, the lock flag and
 * a last-download time for each area. It also turns those times into display text.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

/// <summary>A herd (animal group) the user has, or had, access to.</summary>
public class Herd
{
    /// <summary>
    /// The BP number is the key, so each herd has one row.
    /// </summary>
    [PrimaryKey]
    public string AnimalGroupBPNumber { get; set; }

    public string Name { get; set; }

    public string CustomerName { get; set; }

    /// <summary>
    /// Example: Name "Herd A" and CustomerName "Owner B" give "Herd A - Owner B"; with no customer
    /// name, only Name shows.
    /// </summary>
    [Ignore]
    public string DisplayName => string.IsNullOrEmpty(CustomerName) ? Name : Name + " - " + CustomerName;

    public bool HasAccess { get; set; }

    public bool RecordPermission { get; set; }

    public bool ViewPermission { get; set; }

    public bool ViewEventsPermission { get; set; }

    public bool EditPermission { get; set; }

    /// <summary>Set when MINDA reports the herd locked for changes (events are then held back).</summary>
    public bool HerdLocked { get; set; }

    public int LastUsedSequenceNumber { get; set; }

    public DateTime? LatestHerdTestDate { get; set; }

    /// <summary>
    /// ShouldRefresh turns true once this is more than eight hours old, e.g. downloaded at 06:00
    /// and checked after 14:00.
    /// </summary>
    public DateTime LastDownloaded { get; set; }

    public DateTime GroupsLastDownloaded { get; set; }

    public DateTime ChecklistsLastDownloaded { get; set; }

    public DateTime TemporaryTagsLastDownloaded { get; set; }

    public DateTime NotificationsLastDownloaded { get; set; }

    public DateTime AnimalNotesLastDownloadTime { get; set; }

    public DateTime HoldingPenLastDownloaded { get; set; }

    public DateTime HerdAuditsLastDownloaded { get; set; }

    public DateTime LastWearableEventDate { get; set; }

    [Ignore]
    public string LastDownloadedDisplay => Display(LastDownloaded);

    [Ignore]
    public string GroupsLastDownloadedDisplay => Display(GroupsLastDownloaded);

    [Ignore]
    public string ChecklistsLastDownloadedDisplay => Display(ChecklistsLastDownloaded);

    [Ignore]
    public string HoldingPenLastDownloadedDisplay => Display(HoldingPenLastDownloaded);

    [Ignore]
    public string RecentActivityLastDownloadedDisplay => Display(HoldingPenLastDownloaded);

    [Ignore]
    public string HerdAuditsLastDownloadedDisplay => Display(HerdAuditsLastDownloaded);

    [Ignore]
    public string AnimalNotesLastDownloadedDisplay => Display(AnimalNotesLastDownloadTime);

    /// <summary>The herd's animals were last downloaded long enough ago to download them again (as for a farm's paddocks).</summary>
    [Ignore]
    public bool ShouldRefresh => LastDownloaded < DateTime.Now.AddHours(-8);

    /// <summary>
    /// A time still at its default (DateTime.MinValue) shows as Never. Otherwise the shared date
    /// format is followed by the time in lower case, e.g. 2:05 PM becomes 2:05 pm; the AM/PM text
    /// comes from the current culture.
    /// </summary>
    private static string Display(DateTime lastDownloaded)
    {
        if (lastDownloaded.Date == DateTime.MinValue)
            return "Last updated: Never";

        return "Last updated: " + lastDownloaded.GetDateTheWayEliLikesIt() + " " + lastDownloaded.ToString("h:mm tt").ToLower();
    }
}
