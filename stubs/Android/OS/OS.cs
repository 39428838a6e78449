// Stand-in of the Android host: Android.OS (Bundle, Handler on the one UI thread, Build).
using Android.Host;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            PutAll(other);
        }

        public ICollection<string> KeySet() => _values.Keys.ToList();

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void Put(string key, object value) => _values[key] = value;

        public void PutAll(Bundle other)
        {
            if (other != null)
            {
                foreach (var pair in other._values)
                {
                    _values[pair.Key] = pair.Value;
                }
            }
        }

        public void Remove(string key) => _values.Remove(key);

        public void PutString(string key, string value) => Put(key, value);

        public void PutBoolean(string key, bool value) => Put(key, value);

        public void PutLong(string key, long value) => Put(key, value);

        public string GetString(string key) => Get(key) as string;

        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool value ? value : defaultValue;

        public int GetInt(string key, int defaultValue = 0) => Get(key) is int value ? value : defaultValue;

        /// <summary>
        /// Also returns a value stored as int. Android's Bundle.getLong gives the default for an
        /// Integer value.
        /// </summary>
        public long GetLong(string key, long defaultValue = 0) => Get(key) switch
        {
            long value => value,
            int value => value,
            _ => defaultValue
        };
    }

    /// <summary>Posts work to the UI thread queue, which the device host pumps.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        /// <summary>The stand-in has one looper, the UI thread's.</summary>
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            UiThread.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            UiThread.Post(action, TimeSpan.FromMilliseconds(delayMillis));
            return true;
        }
    }

    /// <summary>The UI thread's message loop (the stand-in has no other).</summary>
    public sealed class Looper : Java.Lang.Object
    {
        private Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();
    }

    public interface IBinder
    {
    }

    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        SV2 = 32,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Tiramisu (33), so SDK checks here always see API level 33, whatever the
            /// machine.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}
