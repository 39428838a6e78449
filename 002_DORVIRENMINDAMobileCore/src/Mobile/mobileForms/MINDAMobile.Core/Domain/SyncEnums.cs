using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>Where a group changed on the device is on its way to MINDA.</summary>
    public enum GroupStatus
    {
        Uploaded,
        Editing,
        ReadyForUpload,
        Uploading,
        Discrepancy
    }

    /// <summary>Where a checklist changed on the device is on its way to MINDA.</summary>
    public enum ChecklistStatus
    {
        Uploaded,
        Editing,
        ReadyForUpload,
        Uploading
    }

    /// <summary>Where a herd audit changed on the device is on its way to MINDA.</summary>
    public enum HerdAuditStatus
    {
        Uploaded,
        Editing,
        ReadyForUpload,
        Uploading
    }

    /// <summary>What a herd audit found for an animal (0, an ID with no animal, is what the breakdown reads as not found).</summary>
    public enum HerdAuditAnimalState
    {
        [Description("Not found")]
        NotFound,
        [Description("Not in audit")]
        NotInAudit,
        Matched,
        Mismatched,
        [Description("Not in group")]
        NotInGroup
    }

    /// <summary>Where an animal note is on its way to or from MINDA.</summary>
    public enum AnimalNoteStatus
    {
        Downloaded,
        Editing,
        ReadyForUpload,
        Uploading,
        Uploaded
    }
}
