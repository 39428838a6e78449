/*
 * Where a duplicate calving was found; onDevice, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum DuplicateCalvingEventType
    {
        onDevice,
        HoldingPen,
        RecentCalving
    }
}
