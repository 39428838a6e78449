using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>The steps of a herd sync, in the order they are shown.</summary>
    public enum HerdDownloadPartType
    {
        [Description("Animals page")]
        AnimalPages,
        /// <summary>The name older screens use for the animal pages.</summary>
        DAU = AnimalPages,
        [Description("Temporary tags")]
        TemporaryTags,
        [Description("NAIT only animals")]
        NaitOnlyAnimals,
        [Description("NAIT details")]
        NaitDetails,
        [Description("Available EIDs")]
        AvailableEids,
        [Description("Removal reasons")]
        RemovalReasons,
        [Description("Treatment info")]
        TreatmentInfo,
        [Description("NAIT constants")]
        NaitConstants,
        Groups,
        Checklists,
        [Description("Animal notes")]
        AnimalNotes,
        Notifications,
        [Description("Processing data")]
        ProcessingData,
        [Description("Saving data")]
        SavingData,
        [Description("Herds and farms")]
        HerdsAndFarms,
        [Description("Saving farms")]
        SavingFarms,
        [Description("Saving herds")]
        SavingHerds,
        Paddocks,
        [Description("Saving paddocks")]
        SavingPaddocks
    }

    public enum HerdDownloadPartStatus
    {
        ToDo,
        Doing,
        Done
    }

    /// <summary>Where a group changed on the device is on its way to MINDA.</summary>
    public enum GroupStatus
    {
        Uploaded,
        Editing,
        ReadyForUpload,
        Uploading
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

    /// <summary>What a herd audit found for an animal.</summary>
    public enum HerdAuditAnimalState
    {
        [Description("Not in audit")]
        NotInAudit,
        Matched,
        Mismatched,
        [Description("Not found")]
        NotFound,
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
