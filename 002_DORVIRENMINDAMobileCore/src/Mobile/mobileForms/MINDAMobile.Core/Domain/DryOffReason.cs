/*
 * The reasons an animal is dried off; Description gives the display text where it differs from the
 * member name.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum DryOffReason
    {
        [Description("Not specified")]
        NotSpecified,
        Eczema,
        [Description("End lactation")]
        EndLactation,
        Lameness,
        [Description("Farm management")]
        FarmManagement,
        Mastitis,
        [Description("Other causes")]
        OtherCauses,
        [Description("Sickness / Disease")]
        SicknessDisease
    }
}
