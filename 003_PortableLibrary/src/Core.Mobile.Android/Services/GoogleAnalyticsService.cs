/*
 * Sends app events to Google Analytics through one lazily built tracker. The constructor only
 * stores the package name and tracker ID. The first TrackEvent call builds the tracker with them
 * and configures it once. Each event then sets the user name and group number as custom dimensions
 * before sending category, action and label.
 */
using Android.Content.PM;
using Com.Google.Analytics.Tracking.Android;
using Android.App;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using Java.Lang;
using DORVIREN.MINDASuite.Core.Domain;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
    public class GoogleAnalyticsService : IAnalyticsService
    {
        #region [ Constructors ]

        public GoogleAnalyticsService(string packageName, string trackerID)
        {
            _packageName = packageName;
            _trackerID = trackerID;
        }
        
        #endregion [ Constructors ]

        #region [ Variables ]

        private readonly string TAG = string.Format("{0} {1}", AppConstants.TAG, "GoogleAnalytics");
        private Tracker _tracker;
        /// <summary>
        /// Fetched with the application context when the service is constructed, so it exists
        /// before any tracker is requested.
        /// </summary>
        private readonly GoogleAnalytics _instance = GoogleAnalytics.GetInstance(Application.Context);
        private string _packageName;
        private string _trackerID;
        
        #endregion [ Variables ]

        #region [ Methods ]

        public void TrackEvent(
            string application,
            string userName,
            string animalGroupBPNumber,
            string action,
            string label)
        {
            var tracker = GetTracker();
            if (tracker != null)
            {
                try
                {
                    // Dimension slots 2 and 3 are set on the shared tracker right before each
                    // event, so every event carries the current user and group values.
                    tracker.SetCustomDimension(2, userName);
                    tracker.SetCustomDimension(3, animalGroupBPNumber);
                    tracker.TrackEvent(
                        application,
                        action,
                        label,
                        null);
                }
                catch (System.Exception ex)
                {
                    LogHelper.Error(TAG, "Failed to log event {0} {1}", action, label);
                    LogHelper.Error(TAG, ex.ToString());
                }
            }
            else
            {
                LogHelper.Info(TAG, "Tracker is null");
            }
        }

        private Tracker GetTracker()
        {
            if (_tracker == null)
            {
                // Runs once; later calls reuse the configured tracker. This step sets IP
                // anonymising, secure transport, the app name and the installed version name read
                // from the package manager.
                _tracker = _instance.GetTracker(_trackerID);
                _tracker.SetAnonymizeIp(true);
                _tracker.SetAppName(AppConstants.TAG);
                _tracker.SetAppVersion(Application.Context.PackageManager.GetPackageInfo(
                    _packageName,
                    0).VersionName);
                _tracker.UseSecure = true;
            }
            return _tracker;
        }
        #endregion [ Methods ]
    }
}
