/*
 * Units, days or weeks, in which a pregnancy duration is given.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum PregnancyDurationUnit
{
    Days,
    Weeks
}
