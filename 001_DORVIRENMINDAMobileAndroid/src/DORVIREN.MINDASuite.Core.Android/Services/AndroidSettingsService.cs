/*
 * Reads and writes named settings in one private SharedPreferences file. Booleans, strings and
 * ints map directly onto preference types, while DateTime and TimeSpan are stored as their tick
 * count in a long. Writes use Apply, which updates the in-memory values at once and writes to disk
 * in the background.
 */
using System;
using Android.App;
using Android.Content;
using DORVIREN.MINDASuite.Core.Services;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
    /// <summary>The app's settings, kept in the shared preferences file of the given name.</summary>
    public class AndroidSettingsService : ISettingsService
    {
        private readonly ISharedPreferences _preferences;

        public AndroidSettingsService(string name)
        {
            // The file is opened once per instance through Application.Context; private mode keeps
            // it to this app.
            _preferences = Application.Context.GetSharedPreferences(name, FileCreationMode.Private);
        }

        public bool GetBoolean(string settingName, bool defaultValue) => _preferences.GetBoolean(settingName, defaultValue);

        /// <summary>
        /// Apply returns without waiting for the disk write and reports no failure, unlike Commit.
        /// </summary>
        public void SetBoolean(string settingName, bool value) => _preferences.Edit().PutBoolean(settingName, value).Apply();

        public string GetString(string settingName, string defaultValue) => _preferences.GetString(settingName, defaultValue);

        public void SetString(string settingName, string value) => _preferences.Edit().PutString(settingName, value).Apply();

        public int GetInt(string settingName, int defaultValue) => _preferences.GetInt(settingName, defaultValue);

        public void SetInt(string settingName, int value) => _preferences.Edit().PutInt(settingName, value).Apply();

        /// <summary>
        /// The key's presence is checked so a missing setting returns the caller's default. A
        /// stored value is rebuilt from its ticks, for example 10,000,000 ticks is one second after
        /// midnight on 1 January of year 1. The kind is not stored, so the value comes back as
        /// Unspecified.
        /// </summary>
        public DateTime GetDateTime(string settingName, DateTime defaultValue) =>
            _preferences.Contains(settingName) ? new DateTime(_preferences.GetLong(settingName, 0)) : defaultValue;

        /// <summary>
        /// Only Ticks is saved, so the DateTimeKind is lost.
        /// </summary>
        public void SetDateTime(string settingName, DateTime value) => _preferences.Edit().PutLong(settingName, value.Ticks).Apply();

        /// <summary>
        /// Same pattern as GetDateTime: 36,000,000,000 stored ticks read back as one hour.
        /// </summary>
        public TimeSpan GetTimeSpan(string settingName, TimeSpan defaultValue) =>
            _preferences.Contains(settingName) ? new TimeSpan(_preferences.GetLong(settingName, 0)) : defaultValue;

        public void SetTimeSpan(string settingName, TimeSpan value) => _preferences.Edit().PutLong(settingName, value.Ticks).Apply();
    }
}
