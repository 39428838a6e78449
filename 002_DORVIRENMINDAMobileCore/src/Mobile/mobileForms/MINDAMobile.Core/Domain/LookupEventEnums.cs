/*
 * Lookup event status and type enums with explicit values; LookupEventStatus runs 0 to 4 with None
 * as its default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum LookupEventStatus
    {
        None = 0, 
        Create = 1,
        Delete = 2,
        Complete = 3,
        CreateSuccesiveEvent = 4
    }

    /// <summary>
    /// Heat through DryOff share numbers with HoldingPenLandingPageType, but Removal is 16 here and
    /// 9 there, Mating at 17 is Name there, and 0 names no member.
    /// </summary>
    public enum LookupEventType
    {
        Heat = 2,
        [Description("Health")]
        HealthRecord = 3,
        Calving = 4,
        [Description("Pregnancy diagnosis")]
        PregnancyDiagnosis = 8,
        [Description("Tag animal")]
        Tag = 10,
        [Description("Body condition score")]
        BodyConditionScore = 11,
        Liveweight = 12,
        [Description("NAIT movement")]
        NaitMovement = 13,
        [Description("Assign EID")]
        AssignEid = 14,
        [Description("Dry off")]
        DryOff = 15,
        [Description("Remove animal")]
        Removal = 16,
        Mating = 17,
    }
}
