/*
 * Event data with a wand name, its new connection status and a Changed flag; it does not derive
 * from EventArgs.
 */
namespace DORVIREN.MINDAMobile.Core.Events
{
    public class WandConnectionStatusChangedEventArgs
    {
        public string WandName { get; }
        public WandConnectionStatus NewStatus { get; }
        public bool Changed { get; }

        public WandConnectionStatusChangedEventArgs(string wandName, WandConnectionStatus newStatus, bool changed)
        {
            WandName = wandName;
            NewStatus = newStatus;
            Changed = changed;
        }
    }
}
