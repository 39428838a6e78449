// Stand-in of the Android host: Android.Content (Context, Intent, package manager, dialog interface).
// Starting an activity goes through Android.Host.ActivityStack.
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual Context ApplicationContext => Application.Context;

        /// <summary>
        /// Only system resources are returned here. On Android, a context returns the app's own
        /// resources.
        /// </summary>
        public Resources Resources => Resources.System;

        public virtual string PackageName => Application.Context?.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();

        public Resources.Theme Theme { get; } = new Resources.Theme();

        public AssetManager Assets { get; } = new AssetManager();

        public object GetSystemService(string name) => SystemServices.Get(name);

        /// <summary>The preferences file of this name (kept in the app's data folder).</summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        /// <summary>The app's folder on external storage (a folder under the app's data folder).</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var folder = Path.Combine(Android.Host.AppData.Folder, "external", type ?? "");
            Directory.CreateDirectory(folder);
            return new Java.IO.File(folder);
        }

        /// <summary>
        /// Android throws when a context that is not an activity starts an activity without the
        /// NewTask flag. This stub does not check for that flag.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Android.Host.ActivityStack.Start(intent, null, -1);

        public void StartActivity(Type activityType) => StartActivity(new Intent(this, activityType));
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        ReorderToFront = 0x00020000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraHtmlText = "android.intent.extra.HTML_TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri data)
        {
            Action = action;
            Data = data;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>The activity class the intent names; null for an implicit intent.</summary>
        public Type Component { get; set; }

        public string Action { get; set; }

        /// <summary>The MIME type of the intent's data (SetType).</summary>
        public string Type { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public List<string> Categories { get; } = new List<string>();

        /// <summary>
        /// The live bundle is returned. Android's Extras returns a copy, so changes to it do not
        /// reach the intent.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Data and Type are kept independently. On Android, SetData clears the type and SetType
        /// clears the data.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            EnsureExtras().PutAll(extras);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value);

        public void RemoveExtra(string name) => Extras?.Remove(name);

        public string GetStringExtra(string name) => Extras?.GetString(name);

        public bool GetBooleanExtra(string name, bool defaultValue) => Extras == null ? defaultValue : Extras.GetBoolean(name, defaultValue);

        public int GetIntExtra(string name, int defaultValue) => Extras == null ? defaultValue : Extras.GetInt(name, defaultValue);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser.EnsureExtras().Put("android.intent.extra.INTENT", target);
            chooser.EnsureExtras().PutString("android.intent.extra.TITLE", title);
            return chooser;
        }

        private Intent Put(string name, object value)
        {
            EnsureExtras().Put(name, value);
            return this;
        }

        private Bundle EnsureExtras() => Extras ??= new Bundle();

        public override string ToString() => $"Intent {{ act={Action} cmp={Component?.Name} dat={Data} }}";
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    /// <summary>The system services the app asks for by name.</summary>
    internal static class SystemServices
    {
        private static readonly Dictionary<string, object> _services = new Dictionary<string, object>();

        public static object Get(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                {
                    // Any other name gives null, and that null is cached. Android returns a
                    // service for many more names.
                    service = name switch
                    {
                        Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        Context.NotificationService => new NotificationManager(),
                        Context.PowerService => new PowerManager(),
                        Context.ConnectivityService => new Android.Net.ConnectivityManager(),
                        Context.AlarmService => new AlarmManager(),
                        _ => null
                    };
                    _services[name] = service;
                }
                return service;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        /// <summary>
        /// This is a fixed value. Android assigns each installed app its own uid.
        /// </summary>
        public int Uid => 10000;
    }

    /// <summary>Every permission is granted; the app's own package is the only one installed.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public Permission CheckPermission(string permission, string packageName) => Permission.Granted;

        /// <summary>
        /// The package name is ignored. Android throws NameNotFoundException for a package that is
        /// not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var version = Application.Context?.GetType().Assembly.GetName().Version ?? new Version(1, 0);
            return new PackageInfo { VersionName = version.ToString(3), VersionCode = version.Major };
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            var launcher = Android.Host.ActivityStack.LauncherActivity;
            if (launcher == null || packageName != Application.Context?.PackageName)
            {
                return null;
            }
            var intent = new Intent(Application.Context, launcher);
            // The NewTask flag is not added here, though Android's launch intent carries it.
            intent.SetAction("android.intent.action.MAIN").AddCategory(Intent.CategoryLauncher);
            return intent;
        }
    }
}
