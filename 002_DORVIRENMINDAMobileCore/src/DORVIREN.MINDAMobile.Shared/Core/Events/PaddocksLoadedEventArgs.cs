/*
 * Event data for a paddock load with four independent flags: loaded, error, background sync and
 * farm changed. Nothing here stops loaded and error from both being true, so handlers must check
 * each flag on its own.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Events
{
	public class PaddocksLoadedEventArgs : EventArgs
	{
		public PaddocksLoadedEventArgs(bool paddocksLoaded, bool error, bool backgroundSync, bool wasFarmChanged)
		{
            PaddocksLoaded = paddocksLoaded;
            Error = error;
            BackgroundSync = backgroundSync;
            WasFarmChanged = wasFarmChanged;
		}
        public bool PaddocksLoaded { get; private set; }
        public bool Error { get; private set; }
        public bool BackgroundSync { get; private set; }
        public bool WasFarmChanged { get; private set; }
	}
}
