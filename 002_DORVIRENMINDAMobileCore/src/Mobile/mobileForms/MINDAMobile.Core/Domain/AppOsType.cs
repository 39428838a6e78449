/*
 * The two mobile platforms the app tells apart: Android and iOS.
 */
namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum AppOsType
    {
        Android,
        iOS
    }
}
