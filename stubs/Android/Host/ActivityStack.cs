// Stand-in of the Android host: the activity stack (what ActivityManager does on a phone).
// The device host starts the app here, sends Back and reads the top activity.
using System.Reflection;
using Android.App;
using Android.Content;

namespace Android.Host
{
    public static class ActivityStack
    {
        private static readonly List<Activity> _activities = new List<Activity>();

        /// <summary>Activities from the bottom of the stack to the top.</summary>
        public static IReadOnlyList<Activity> Activities => _activities;

        public static Activity Top => _activities.Count == 0 ? null : _activities[^1];

        /// <summary>The [Activity(MainLauncher = true)] class of the started app.</summary>
        public static Type LauncherActivity { get; private set; }

        /// <summary>Intents that named no activity (system screens, share sheets): kept for the device host to show.</summary>
        public static List<Intent> ExternalIntents { get; } = new List<Intent>();

        /// <summary>
        /// Starts the app as a phone does: makes the calling thread the UI thread, creates the
        /// [Application] class, calls its OnCreate, then starts the MainLauncher activity.
        /// Pump the UI thread (UiThread.Pump) to let the activity come up.
        /// </summary>
        public static Application Launch(Assembly app)
        {
            UiThread.Attach();
            var types = app.GetTypes();
            var applicationType = types.FirstOrDefault(t => !t.IsAbstract && typeof(Application).IsAssignableFrom(t)
                && t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
            LauncherActivity = types.FirstOrDefault(t => !t.IsAbstract && typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

            Application.Context = new Application { Package = app.GetName().Name };
            var application = (Application)Create(applicationType);
            application.Package = app.GetName().Name;
            Application.Context = application;
            application.OnCreate();

            if (LauncherActivity != null)
            {
                Start(new Intent(application, LauncherActivity).SetAction("android.intent.action.MAIN").AddCategory(Intent.CategoryLauncher), null, -1);
            }
            return application;
        }

        /// <summary>The back key: cancels a cancelable dialog on top, else calls the top activity's OnBackPressed (which finishes it by default).</summary>
        public static void Back()
        {
            UiThread.Run(() =>
            {
                var dialog = Popups.Current;
                if (dialog != null)
                {
                    if (dialog.Cancelable)
                    {
                        dialog.Cancel();
                    }
                    return;
                }
                Top?.OnBackPressed();
            });
        }

        internal static void Start(Intent intent, Activity caller, int requestCode)
        {
            UiThread.Post(() => DoStart(intent, caller, requestCode));
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
            {
                return;
            }
            activity.IsFinishing = true;
            UiThread.Post(() => DoFinish(activity));
        }

        private static void DoStart(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Component;
            // An intent without an activity component is only recorded here, whereas Android would
            // resolve an implicit intent against installed intent filters and start the match.
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                Android.Util.Log.Info("ActivityStack", "No activity for " + intent);
                ExternalIntents.Add(intent);
                return;
            }

            var flags = intent.Flags;
            // Reuse is decided by intent flags alone; a launch mode declared for the activity,
            // which Android honours, is not read here.
            var existing = _activities.FindLastIndex(a => a.GetType() == type && !a.IsFinishing);
            if (existing >= 0 && (flags.HasFlag(ActivityFlags.ClearTop) || flags.HasFlag(ActivityFlags.ReorderToFront)))
            {
                var found = _activities[existing];
                if (flags.HasFlag(ActivityFlags.ClearTop))
                {
                    FinishAbove(existing);
                }
                else if (found != Top)
                {
                    Top.PerformPause();
                    Top.PerformStop();
                    _activities.Remove(found);
                    _activities.Add(found);
                }
                if (flags.HasFlag(ActivityFlags.SingleTop) || flags.HasFlag(ActivityFlags.ReorderToFront))
                {
                    found.Intent = intent;
                    found.PerformNewIntent(intent);
                    Bring(found);
                    return;
                }
                FinishAbove(existing - 1);
            }
            else if (flags.HasFlag(ActivityFlags.SingleTop) && Top?.GetType() == type)
            {
                Top.Intent = intent;
                Top.PerformPause();
                Top.PerformNewIntent(intent);
                Top.PerformResume();
                return;
            }

            var previous = Top;
            if (previous?.State == ActivityState.Resumed)
            {
                previous.PerformPause();
            }
            var activity = (Activity)Create(type);
            activity.Intent = intent;
            // A missing Label leaves the title null, whereas Android falls back to the
            // application's label.
            activity.Title = type.GetCustomAttribute<ActivityAttribute>()?.Label;
            activity.ResultTo = requestCode >= 0 ? caller : null;
            activity.RequestCode = requestCode;
            _activities.Add(activity);
            activity.PerformCreate();
            if (activity.IsFinishing)
            {
                return;
            }
            activity.PerformStart(false);
            activity.PerformResume();
            if (previous != null && previous.State == ActivityState.Paused)
            {
                previous.PerformStop();
            }
        }

        private static void DoFinish(Activity activity)
        {
            if (!_activities.Contains(activity))
            {
                return;
            }
            var wasTop = activity == Top;
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
            }
            _activities.Remove(activity);
            if (wasTop && Top != null)
            {
                var next = Top;
                if (activity.ResultTo == next)
                {
                    next.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
                Bring(next);
            }
            if (activity.State != ActivityState.Stopped && activity.State != ActivityState.Created)
            {
                activity.PerformStop();
            }
            activity.PerformDestroy();
        }

        private static void Bring(Activity activity)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.PerformStart(true);
            }
            if (activity.State != ActivityState.Resumed)
            {
                activity.PerformResume();
            }
        }

        private static void FinishAbove(int index)
        {
            for (var i = _activities.Count - 1; i > index; i--)
            {
                var activity = _activities[i];
                activity.IsFinishing = true;
                if (activity.State == ActivityState.Resumed)
                {
                    activity.PerformPause();
                }
                _activities.RemoveAt(i);
                if (activity.State != ActivityState.Stopped)
                {
                    activity.PerformStop();
                }
                activity.PerformDestroy();
            }
        }

        private static object Create(Type type)
        {
            var handleCtor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null && handleCtor != null)
            {
                return handleCtor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
            }
            return Activator.CreateInstance(type, nonPublic: true);
        }
    }
}
