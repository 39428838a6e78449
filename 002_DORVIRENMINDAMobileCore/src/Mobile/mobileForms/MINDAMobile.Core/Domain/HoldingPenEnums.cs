/*
 * Holding pen status, upload status and landing page type enums; HoldingPenStatus names only
 * Processing at 1, so its default 0 has no name.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum HoldingPenStatus
    {
        Processing = 1
    }

    /// <summary>
    /// Same numbers as PastureCoverStatus, with ReadyForUpload at 2 where that enum has Pending.
    /// </summary>
    public enum HoldingPenUploadStatus
    {
        Uploaded = 0,
        Uploading = 1,
        ReadyForUpload = 2
    }

    /// <summary>
    /// Explicit values 0 to 25; 0 to 22 match RecentActivityLandingPageType by name and number, but
    /// from 23 they differ: here Unknown is 23, RunWithBull 24 and HoldingPenException 25.
    /// </summary>
    public enum HoldingPenLandingPageType
    {
        [Description("DIY mating")]
        DIYMating = 0,
        [Description("Observed mating")]
        NaturalMating = 1,
        Heat = 2,
        HealthRecord = 3,
        Calving = 4,
        CompleteHealthPlan = 5,
        AddDose = 6,
        GiveDose = 7,
        [Description("Pregnancy diagnosis")]
        PregnancyDiagnosis = 8,
        [Description("Remove animal")]
        Removal = 9,
        [Description("Tagging")]
        Tag = 10,
        [Description("BCS")]
        BodyConditionScore = 11,
        Liveweight = 12,
        [Description("NAIT movement")]
        NaitMovement = 13,
        [Description("Assign EID")]
        AssignEid = 14,
        [Description("Dry off")]
        DryOff = 15,
        ModifyHealthRecord = 16,
        Name = 17,
        Purchase = 18,
        GroupMove = 19,
        [Description("NAIT only - registration")]
        NaitOnlyRegister = 20,
        [Description("NAIT only - removal")]
        NaitOnlyRemoval = 21,
        [Description("NAIT only - feeder calf")]
        NaitOnlyFeederCalf = 22,
        Unknown = 23,
        RunWithBull = 24,
        [Description("Holding pen exception")]
        HoldingPenException = 25
    }
}
