/*
 * Reports through one property whether a network connection is currently available.
 */
namespace DORVIREN.MINDASuite.Core.Services
{
    public interface IConnectivityService
    {
        bool IsConnected { get; }
    }
}
