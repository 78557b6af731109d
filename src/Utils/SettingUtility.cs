using System;
using System.Security.Cryptography;
using System.IO.IsolatedStorage;

namespace Nokia.SpamFilter.UI.Utils
{
    public static class SettingUtility
    {
        /// <summary>
        /// Shared application settings; every store saves to disk at once.
        /// </summary>
        static IsolatedStorageSettings _settings = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>
        /// Stores the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        public static void StoreSetting(string settingName, string value)
        {
            StoreSetting<string>(settingName, value);
        }

        /// <summary>
        /// Gets a value indicating whether there is setting with the specified name.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        public static bool Contains(string settingName)
        {
            return _settings.Contains(settingName);
        }

        /// <summary>
        /// Stores the setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        public static void StoreSetting<TValue>(string settingName, TValue value)
        {
            if (!_settings.Contains(settingName))
            {
                _settings.Add(settingName, value);
            }
            else
            {
                _settings[settingName] = value;
            }
            _settings.Save();
        }

        /// <summary>
        /// Tries to get setting.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        /// <returns>True or false, depending is there such setting.</returns>
        public static bool TryGetSetting<TValue>(string settingName, out TValue value)
        {
            if (_settings.Contains(settingName))
            {
                // Throws InvalidCastException if the stored value is not a TValue.
                value = (TValue)_settings[settingName] ;
                return true;
            }
            value = default(TValue);
            return false;
        }

    }
}
