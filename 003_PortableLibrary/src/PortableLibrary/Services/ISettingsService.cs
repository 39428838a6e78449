/*
 * Reads and writes named settings as bool, string, int or DateTime values in get and set pairs.
 * Each getter takes a default value, to be returned when no value is stored under that name.
 */
using System;

namespace DORVIREN.MINDASuite.Core.Services
{
    public interface ISettingsService
    {
        bool GetBoolean(string settingName, bool defaultValue);
        void SetBoolean(string settingName, bool value);

        string GetString(string settingName, string defaultValue);
        void SetString(string settingName, string value);

        int GetInt(string settingName, int defaultValue);
        void SetInt(string settingName, int value);

        DateTime GetDateTime(string settingName, DateTime defaultValue);
        void SetDateTime(string settingName, DateTime value);
    }
}
