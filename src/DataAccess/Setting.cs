namespace Nokia.SpamFilter.DataAccess
{
    /// <summary>
    /// One stored setting. The SettingItem numbers are also the service's setting ids; aliases
    /// share the number, and so the key, of the setting they name.
    /// </summary>
    public class Setting
    {
        public enum SettingItem
        {
            BlacklistFilter = 0,
            CheckPhoneBlackList = BlacklistFilter,
            KeywordsFilter = 1,
            WhitelistFilter = 2,
            AutoUpdateKeywords = 3,
            Private = 4,
            CheckSmsPublicCache = Private,
            NotifyOnIncomingMsg = 5,
            LiveTile = 6,
            LiveTileCheckBox = LiveTile,
            EnableAutoAllow = 7,
            PrivacyHasBeenRead = 8,
            FirstLunchCompleted = PrivacyHasBeenRead,
            EnableSchedule = 9,
            EnableScheduleRecurrence = 10,
            ScheduleStartTime = 11,
            ScheduleEndTime = 12,
            PopDialogCheckBoxStatus = 13
        }

        /// <summary>
        /// The storage key of each SettingItem, indexed by its number.
        /// </summary>
        public static readonly string[] SettingsKeyStr =
        {
            "BlacklistFilter", "KeywordsFilter", "WhitelistFilter", "AutoUpdateKeywords", "Private",
            "NotifyOnIncomingMsg", "LiveTile", "EnableAutoAllow", "PrivacyHasBeenRead", "EnableSchedule",
            "EnableScheduleRecurrence", "ScheduleStartTime", "ScheduleEndTime", "PopDialogCheckBoxStatus"
        };

        public SettingItem SettingName { get; set; }

        public string SettingValue { get; set; }
    }
}
