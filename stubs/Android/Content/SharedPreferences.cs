// Stand-in of the Android host: shared preferences. Each preferences file keeps its values in
// shared_prefs/NAME.json in the app's data folder.
using System.Text.Json;
using Android.Host;

namespace Android.Content
{
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> _files = new Dictionary<string, SharedPreferences>();

        private readonly string _path;
        private readonly Dictionary<string, JsonElement> _values;

        private SharedPreferences(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
                : new Dictionary<string, JsonElement>();
        }

        public static SharedPreferences Get(string name)
        {
            lock (_files)
            {
                var path = Path.Combine(AppData.Folder, "shared_prefs", name + ".json");
                if (!_files.TryGetValue(path, out var preferences))
                {
                    preferences = _files[path] = new SharedPreferences(path);
                }
                return preferences;
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        /// <summary>
        /// A key stored as another type throws InvalidOperationException from JsonElement in these
        /// getters, where Android throws ClassCastException.
        /// </summary>
        public bool GetBoolean(string key, bool defValue) => TryGet(key, out var value) ? value.GetBoolean() : defValue;

        public int GetInt(string key, int defValue) => TryGet(key, out var value) ? value.GetInt32() : defValue;

        public long GetLong(string key, long defValue) => TryGet(key, out var value) ? value.GetInt64() : defValue;

        public string GetString(string key, string defValue) => TryGet(key, out var value) ? value.GetString() : defValue;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private bool TryGet(string key, out JsonElement value)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out value);
            }
        }

        private void Commit(Dictionary<string, JsonElement> changes)
        {
            lock (_values)
            {
                foreach (var change in changes)
                {
                    _values[change.Key] = change.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _preferences;
            private readonly Dictionary<string, JsonElement> _changes = new Dictionary<string, JsonElement>();

            public Editor(SharedPreferences preferences)
            {
                _preferences = preferences;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            /// <summary>
            /// Apply merges the changes and writes the JSON file before it returns here, whereas
            /// Android's apply updates memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() => _preferences.Commit(_changes);

            private ISharedPreferencesEditor Put<T>(string key, T value)
            {
                _changes[key] = JsonSerializer.SerializeToElement(value);
                return this;
            }
        }
    }
}
