/*
 * Reports the phone's connection as None, Wifi or Cellular and raises ConnectionStatusChanged when
 * it moves between them. Initialise must run first: it records the current type and registers a
 * default-network callback. That callback's available and lost events call CheckConnection, which
 * reads the type again and raises the event only when it differs from the recorded one.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Android.Components
{
    /// <summary>Tells the app which network the phone is on (Wi-Fi, mobile or none) and when that changes.</summary>
    public class AndroidConnectivityComponent : IConnectivityComponent
    {
        private ConnectionType _connectionType;

        /// <summary>
        /// Fetched from the system service on each use rather than held.
        /// </summary>
        private ConnectivityManager Manager => (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);

        public ConnectionType ConnectionType
        {
            get
            {
                var network = Manager.ActiveNetworkInfo;

                // No active network, or one that is not connected, counts as None.
                if (network == null || !network.IsConnected)
                {
                    return ConnectionType.None;
                }

                // Any connected network whose type name is not WIFI, ignoring case, counts as
                // Cellular; "wifi" gives Wifi and "MOBILE" gives Cellular.
                return network.TypeName.ToUpperInvariant() == "WIFI" ? ConnectionType.Wifi : ConnectionType.Cellular;
            }
        }

        public event EventHandler<ConnectionStatusChangeEventArgs> ConnectionStatusChanged;

        public void Initialise()
        {
            // Records the starting type so that the first callback compares against it and does
            // not report a change that has not happened.
            _connectionType = ConnectionType;
            Manager.RegisterDefaultNetworkCallback(new NetworkCallback(this));
        }

        private void CheckConnection()
        {
            var oldType = _connectionType;
            _connectionType = ConnectionType;

            // Several callbacks for one change raise the event once, since the later ones find the
            // type already recorded.
            if (_connectionType != oldType)
            {
                ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangeEventArgs(oldType, _connectionType));
            }
        }

        /// <summary>
        /// Holds its component so that the system's network callbacks reach that component's
        /// CheckConnection.
        /// </summary>
        private class NetworkCallback : ConnectivityManager.NetworkCallback
        {
            private readonly AndroidConnectivityComponent _component;

            public NetworkCallback(AndroidConnectivityComponent component)
            {
                _component = component;
            }

            public override void OnAvailable(Network network) => _component.CheckConnection();

            public override void OnLost(Network network) => _component.CheckConnection();
        }
    }
}
