/*
 * Network connection kinds; None, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.Services
{
    public enum ConnectionType
    {
        None,
        Wifi,
        Cellular
    }
}
