/*
 * Units for a treatment duration: hours, days or milkings.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum TreatmentDurationUnitDTO
{
    Hour,
    Day,
    Milking
}
