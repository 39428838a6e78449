/*
 * Time-of-day slots, with AM first at 0, so AM is the default.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum ReferenceTimeOfDayDTO
{
    AM,
    MD,
    PM
}
