/*
 * Names each kind of holding pen event with a fixed number. Most kinds also carry a display label
 * in a DescriptionAttribute. Heat, Calving, Liveweight, Name, Purchase and Unknown have no
 * attribute.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>The kind of an event held in MINDA's holding pen; values match <see cref="HoldingPenLandingPageType"/>.</summary>
    public enum HoldingPenEventType
    {
        /// <summary>
        /// The explicit numbers run from 0 to 23 with no gaps, and they tie each kind to its
        /// matching value elsewhere. Renumbering or inserting a member breaks that match.
        /// </summary>
        [Description("DIY mating")]
        DIYMating = 0,
        [Description("Observed mating")]
        NaturalMating = 1,
        Heat = 2,
        [Description("Health record")]
        HealthRecord = 3,
        Calving = 4,
        [Description("Complete health plan")]
        CompleteHealthPlan = 5,
        [Description("Add dose")]
        AddDose = 6,
        [Description("Give dose")]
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
        [Description("Modify health record")]
        ModifyHealthRecord = 16,
        Name = 17,
        Purchase = 18,
        [Description("Group move")]
        GroupMove = 19,
        [Description("NAIT only - registration")]
        NaitOnlyRegister = 20,
        [Description("NAIT only - removal")]
        NaitOnlyRemoval = 21,
        [Description("NAIT only - feeder calf")]
        NaitOnlyFeederCalf = 22,
        /// <summary>
        /// Unknown has no label and holds the highest number, after every real kind.
        /// </summary>
        Unknown = 23
    }
}
