// Stand-in of the Android host: small framework classes (Android.Resource ids, Manifest
// permissions, Provider.Settings actions, Uri, connectivity that always reports online, FileProvider).
namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Text1 = 0x01020014;
        }

        public static class Attribute
        {
            public const int StateEnabled = 0x0101009e;
            public const int StateSelected = 0x010100a1;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionApplicationSettings = "android.settings.APPLICATION_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ExtraAppPackage = "android.provider.extra.APP_PACKAGE";
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// Joins the parts as given. Android's Uri.fromParts encodes the scheme-specific part and
        /// the fragment, so reserved characters come out differently there.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => _value;
    }

    /// <summary>The stand-in device is always online over Wi-Fi.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();

        /// <summary>The default network (Wi-Fi) is there from the start: the callback hears it is available.</summary>
        public void RegisterDefaultNetworkCallback(NetworkCallback networkCallback)
        {
            Android.Host.UiThread.Post(() => networkCallback.OnAvailable(Network.Default));
        }

        public class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network)
            {
            }

            public virtual void OnLost(Network network)
            {
            }
        }
    }

    public sealed class Network : Java.Lang.Object
    {
        internal static readonly Network Default = new Network();

        private Network()
        {
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;

        public string TypeName => "WIFI";
    }
}

namespace Android.Transitions
{
    public class Transition : Java.Lang.Object
    {
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Shares a file as a content:// URI of the app's file provider.</summary>
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            // Puts the whole absolute path after the authority. AndroidX maps the file to a name
            // from the provider's path configuration and throws IllegalArgumentException for a
            // file outside its configured roots.
            return Android.Net.Uri.Parse("content://" + authority + "/" + System.Uri.EscapeDataString(file.AbsolutePath.TrimStart('/')).Replace("%2F", "/"));
        }
    }
}
