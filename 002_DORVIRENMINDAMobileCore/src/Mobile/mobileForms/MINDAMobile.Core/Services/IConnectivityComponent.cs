/*
 * Contract for a connectivity watcher: the current ConnectionType, a ConnectionStatusChanged event
 * and an Initialise call.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public interface IConnectivityComponent
    {
        ConnectionType ConnectionType { get; }
        event EventHandler<ConnectionStatusChangeEventArgs> ConnectionStatusChanged;
        void Initialise();
    }
}
