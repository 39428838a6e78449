using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core
{
    /// <summary>The steps of a herd sync, in the order they are shown.</summary>
    public enum HerdDownloadPartType
    {
        [Description("Animals page")]
        AnimalPages,
        /// <summary>The name older screens use for the animal pages (an alias: lists of the parts take each value once).</summary>
        [Description("Animals page")]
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
}
