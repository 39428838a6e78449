/*
 * Sends user identity, screen views and custom events to Firebase Analytics through an instance
 * fetched with the application context. The SupportedInSdkVersion(21) mark is what the
 * bootstrapper's assembly scan checks before registering this class. A screen view becomes a
 * screen_view event that goes through RecordUserEvent. Both methods catch failures while building
 * or sending and log them rather than rethrowing.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Firebase;
using Firebase.Analytics;
using Java.Lang;
using Environment = System.Environment;
using Exception = System.Exception;
using Fragment = Android.App.Fragment;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Services
{
    [SupportedInSdkVersion(21)]
    public class FirebaseAnalyticsProvider : IAnalyticsProvider
    {
        private ApplicationSettings _settings;
        private readonly FirebaseAnalytics _instance = FirebaseAnalytics.GetInstance(global::Android.App.Application.Context);
        private readonly string TAG = string.Format("{0} {1}", MobileAppConstants.TAG, nameof(FirebaseAnalytics));

        public FirebaseAnalyticsProvider(ApplicationSettings settings)
        {
            _settings = settings;
        }

        public string Name => nameof(FirebaseAnalyticsProvider);

        public void IdentifyUser()
        {
            // FarmID falls back to an empty string when no farm is selected, so the property is
            // still written.
            _instance.SetUserId(_settings.UserID);
            _instance.SetUserProperty("HerdBPNumber", _settings.SelectedHerdBPNumber);
            _instance.SetUserProperty("FarmID", _settings.SelectedFarmID?.ToString() ?? "");
        }

        public void RecordException(Exception exception)
        {
        }   

        public void RecordScreenView(object screen, string screenName)
        {
            try
            {
                // For a fragment, the caller's name is replaced by the fragment's class name. For
                // an activity, the given name is kept. Anything else throws, and the catch below
                // logs that throw along with the name.
                if (screen is Fragment)
                {
                    screenName = screen.GetType().Name;
                }
                else if (!(screen is global::Android.App.Activity))
                {
                    throw new Exception("Trying to record screen view, without activity or fragment.");
                }
                RecordUserEvent("screen_view", null, null, null, new Dictionary<string, string>
                {
                    {"screen_name", screenName }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Info(TAG, "Failed to log screen view {0}", screenName);
                LogHelper.Error(TAG, ex);

            }
        }

        /// <summary>
        /// Only one value is stored under the action key, chosen in this order: the label, then the
        /// numeric value, then placeholder text. For example, action "tap" with a null label and
        /// value 5 puts the long 5 under the fixed action id.
        /// </summary>
        public void RecordUserEvent(string category, string action, string label, long? value, Dictionary<string, string> extraData)
        {
            Bundle bundle = new Bundle();
            try
            {
                if (!string.IsNullOrEmpty(action))
                {
                    if (!string.IsNullOrEmpty(label))
                    {
                        bundle.PutString(FirebaseHelper.FixEventId(action), label);
                    }
                    else if (value.HasValue)
                    {
                        bundle.PutLong(FirebaseHelper.FixEventId(action), value.Value);
                    }
                    else
                    {
                        bundle.PutString(FirebaseHelper.FixEventId(action), "no extra data");
                    }
                }

                // Extra entries are added after the action entry, so an extra key equal to the
                // fixed action id overwrites it.
                if (extraData != null)
                {
                    foreach (var kvPair in extraData)
                    {
                        bundle.PutString(kvPair.Key, kvPair.Value);
                    }
                }
                // The category, passed through FixEventId, becomes the Firebase event name, and
                // the bundle carries its parameters.
                _instance.LogEvent(FirebaseHelper.FixEventId(category), bundle);
            }
            catch (Exception ex)
            {
                LogHelper.Info(TAG, "Failed to log event {0} {1}", action, label);
                LogHelper.Error(TAG, ex);

            }
        }
    }
}
