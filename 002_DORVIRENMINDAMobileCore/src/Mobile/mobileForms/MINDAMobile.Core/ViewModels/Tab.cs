/*
 * Six tabs; Summary, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum Tab
    {
        Summary,
        Production,
        Reproduction,
        Health,
        Weight,
        Notes
    }
}
