/*
 * Keeps one AppSettings object in application settings under the key "Spamfilter1.5".
 * RestoreAppSettings reads it and SaveAppSettings writes it.
 */
using System;
using System.Linq;
using Nokia.SpamFilter.UI.Models;
using System.Runtime.Serialization.Json;


namespace Nokia.SpamFilter.UI.Utils
{
    public static class AppSettingsHandler
    {
        public static readonly string SettingVersion15;

        public static AppSettings RestoreAppSettings()
        {
            AppSettings setting = null;
            SettingUtility.TryGetSetting<AppSettings>(SettingVersion15, out setting);
            return setting;
        }

        public static void SaveAppSettings(AppSettings setting)
        {
            SettingUtility.StoreSetting<AppSettings>(SettingVersion15, setting);
        }

         /// <summary>
         /// Runs before any member is first used and stores a fresh AppSettings when the key is
         /// absent, so a first restore returns an object rather than null.
         /// </summary>
         static AppSettingsHandler()
        {
            SettingVersion15 = "Spamfilter1.5";
            if (!SettingUtility.Contains(SettingVersion15))
            {
                var newSetting = new AppSettings();
                SettingUtility.StoreSetting<AppSettings>(SettingVersion15, newSetting);
            }
        }
    }
}
