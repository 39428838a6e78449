/*
 * Wand connection states 0 to 3; Disconnected, labelled "Not connected", is the default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Events
{
    public enum WandConnectionStatus
    {
        [Description("Not connected")]
        Disconnected,
        Connecting,
        [Description("Connection failed")]
        ConnectionFailed,
        Connected
    }
}
