/*
 * Holding pen banner kinds; None, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum HoldingPenBannerType
    {
        None,
        Error,
        Warning,
        Info
    }
}
