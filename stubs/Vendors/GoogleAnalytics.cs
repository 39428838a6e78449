// Stand-in of the Google Analytics (v2) tracker: does nothing (the stand-in phone sends no analytics).
using Android.Content;

namespace Com.Google.Analytics.Tracking.Android
{
    public sealed class GoogleAnalytics : Java.Lang.Object
    {
        private GoogleAnalytics()
        {
        }

        public static GoogleAnalytics GetInstance(Context context) => new GoogleAnalytics();

        /// <summary>
        /// Every tracker here ignores all its calls and sends nothing, unlike the real tracker.
        /// </summary>
        public Tracker GetTracker(string trackingId) => new Tracker();
    }

    public sealed class Tracker : Java.Lang.Object
    {
        internal Tracker()
        {
        }

        public bool UseSecure { get; set; }

        public void SetAnonymizeIp(bool anonymize)
        {
        }

        public void SetAppName(string appName)
        {
        }

        public void SetAppVersion(string appVersion)
        {
        }

        public void SetCustomDimension(int index, string value)
        {
        }

        public void TrackEvent(string category, string action, string label, long? value)
        {
        }
    }
}
