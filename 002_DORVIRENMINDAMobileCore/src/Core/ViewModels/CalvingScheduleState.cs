/*
 * Calving schedule row states; GroupHeader, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum CalvingScheduleState
    {
        GroupHeader,
        Recorded,
        Overdue,
        Upcoming,
        Calved,
        Missed
    }
}
