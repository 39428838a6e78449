/*
 * Landing page types and sources for recent activity, each member with a text label.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>
    /// Explicit values 0 to 25 with mostly lower-case labels, except where an acronym leads, as in
    /// "DIY mating"; 0 to 22 share names and numbers with HoldingPenLandingPageType.
    /// </summary>
    public enum RecentActivityLandingPageType
    {
        [Description("DIY mating")]
        DIYMating = 0,
        [Description("observed natural mating")]
        NaturalMating = 1,
        [Description("heat")]
        Heat = 2,
        [Description("health record")]
        HealthRecord = 3,
        [Description("calving")]
        Calving = 4,
        [Description("complete health record")]
        CompleteHealthPlan = 5,
        [Description("add dose")]
        AddDose = 6,
        [Description("give dose")]
        GiveDose = 7,
        [Description("pregnancy diagnosis")]
        PregnancyDiagnosis = 8,
        [Description("remove animal")]
        Removal = 9,
        [Description("tagging")]
        Tag = 10,
        [Description("body condition score")]
        BodyConditionScore = 11,
        [Description("liveweight")]
        Liveweight = 12,
        [Description("NAIT movement")]
        NaitMovement = 13,
        [Description("assign EID")]
        AssignEid = 14,
        [Description("dry off")]
        DryOff = 15,
        [Description("modify health record")]
        ModifyHealthRecord = 16,
        [Description("name")]
        Name = 17,
        [Description("purchase")]
        Purchase = 18,
        [Description("group move")]
        GroupMove = 19,
        [Description("NAIT only registration")]
        NaitOnlyRegister = 20,
        [Description("NAIT only removal")]
        NaitOnlyRemoval = 21,
        [Description("NAIT only feeder calf")]
        NaitOnlyFeederCalf = 22,
        /// <summary>
        /// From 23 the two lists part: here StartRunWithBull is 23, EndRunWithBull 24 and Unknown
        /// 25, while HoldingPenLandingPageType has Unknown at 23 and a single RunWithBull at 24.
        /// </summary>
        [Description("start run with bull")]
        StartRunWithBull = 23,
        [Description("end run with bull")]
        EndRunWithBull = 24,
        [Description("unknown event")]
        Unknown = 25
    }

    /// <summary>
    /// Three sources, each with a label; Mobile, at 0, is the default.
    /// </summary>
    public enum RecentActivitySource
    {
        [Description("MINDAMobile")]
        Mobile,
        [Description("Protrack")]
        Protrack,
        [Description("MINDALive")]
        Web
    }
}
