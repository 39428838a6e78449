/*
 * Carries the connection type from before a change and the one after it to handlers of a
 * connection status event. Both values are set once in the constructor and are read-only.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public class ConnectionStatusChangeEventArgs : EventArgs
    {
        public ConnectionType OldType { get; }

        public ConnectionType NewType { get; }

        public ConnectionStatusChangeEventArgs(ConnectionType oldType, ConnectionType newType)
        {
            OldType = oldType;
            NewType = newType;
        }
    }
}
