// Stand-in of Firebase Analytics: does nothing (the stand-in phone sends no analytics).
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        private FirebaseAnalytics()
        {
        }

        public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics();

        public void SetUserId(string id)
        {
        }

        public void SetUserProperty(string name, string value)
        {
        }

        public void LogEvent(string name, Bundle parameters)
        {
        }
    }
}
