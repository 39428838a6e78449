/*
 * Dry-off reasons: the multi-word members carry Description attributes with spaced display text,
 * and the single-word members carry none.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum DryOffReasonDTO
{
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
