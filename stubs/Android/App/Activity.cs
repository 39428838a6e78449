// Stand-in of the Android host: Android.App.Activity. Its lifecycle is driven by
// Android.Host.ActivityStack; its content view is built from the app's layout XML.
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : ContextWrapper
    {
        private Window _window;
        private FragmentManager _fragmentManager;

        internal ActivityState State { get; set; }

        internal Activity ResultTo { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        public Intent Intent { get; set; }

        public Application Application => (Application)Application.Context;

        public override Context ApplicationContext => Application.Context;

        public bool IsFinishing { get; internal set; }

        public string Title { get; set; }

        public Window Window => _window ??= new Window();

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public FragmentManager FragmentManager => _fragmentManager ??= new FragmentManager(this);

        /// <summary>The content view set by SetContentView (the device host reads the screen from it).</summary>
        public View ContentView => Window.Content;

        public View CurrentFocus => Window.Content?.FindFocus();

        public void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(layoutResId, null));

        public void SetContentView(View view) => Window.Content = view;

        public View FindViewById(int id) => Window.Content?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => UiThread.Run(action);

        public override void StartActivity(Intent intent) => ActivityStack.Start(intent, this, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityStack.Start(intent, this, requestCode);

        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish() => ActivityStack.Finish(this);

        public virtual void OnBackPressed() => Finish();

        /// <summary>Every permission is granted: the answer comes back on the UI thread.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => Permission.Granted).ToArray();
            UiThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual bool DispatchTouchEvent(MotionEvent ev) => Window.Content?.DispatchTouchEvent(ev) == true || OnTouchEvent(ev);

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// Every lifecycle hook here is an empty body. Android fails with SuperNotCalledException
        /// when an override skips the base call, but this stub makes no such check. PerformCreate
        /// also always passes null, where Android passes the saved state when an activity is
        /// re-created.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void PerformCreate()
        {
            State = ActivityState.Created;
            OnCreate(null);
        }

        internal void PerformStart(bool restart)
        {
            if (restart)
            {
                OnRestart();
            }
            OnStart();
            State = ActivityState.Started;
        }

        internal void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
            _fragmentManager?.DispatchResume();
        }

        internal void PerformPause()
        {
            _fragmentManager?.DispatchPause();
            OnPause();
            State = ActivityState.Paused;
        }

        internal void PerformStop()
        {
            OnStop();
            State = ActivityState.Stopped;
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            State = ActivityState.Destroyed;
            Popups.CloseOwnedBy(this);
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    internal enum ActivityState
    {
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    /// <summary>
    /// These attribute classes carry only a few of the properties of the Xamarin.Android
    /// attributes. Each one only holds the values it is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Theme { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }

        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }
    }
}
