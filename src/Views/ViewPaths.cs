/*
 * Holds page URI strings as constants, so navigation code and page names stay in one place.
 */
namespace Nokia.SpamFilter.UI.Views
{
    public class ViewPaths
    {
        /// <summary>
        /// The verbatim and regular literals here give the same text, because none of the paths
        /// contain escape characters.
        /// </summary>
        public const string ProfilePagePath = @"/Views/ProfilePage.xaml";

        public const string BlacklistPagePath = @"/Views/BlacklistPage.xaml";

        public const string HelpPagePath = "/Views/HelpPage.xaml";

        public const string AboutPagePath = "/Views/AboutPage.xaml";

        public const string BlockedMessagesInThreadPagePath = @"/Views/BlockedMessagesInThreadPage.xaml";

        public const string AdvancedSettingPagePath = "/Views/AdvancedSettingPage.xaml";

        public const string AddBlacklistPagePath = "/Views/AddBlacklistPage.xaml";

        public const string AddBlacklistManuallyPagePath = "/Views/AddBlacklistManuallyPage.xaml";

        /// <summary>
        /// Despite the constant's name, this points to PhoneNumberAttributionPage.xaml.
        /// </summary>
        public const string SearchLocationPagePath = "/Views/PhoneNumberAttributionPage.xaml";

        public const string BlockedCallsPagePath = "/Views/BlockedCallsPage.xaml";

        public const string BlockedThreadsPagePath = "/Views/BlockedThreadsPage.xaml";

        public const string MainPagePath = "/Views/MainPage.xaml";

        public const string ErrorPagePath = "/Views/ErrorPage.xaml";

        public const string PrivacyPagePath = "/Views/PrivacyPage.xaml";

        public const string AllowedListPagePath = "/Views/AllowedListPage.xaml";

        public const string PhoneBookPagePath = "/Views/PhoneBookPage.xaml";

        public const string SchedulePagePath = "/Views/SchedulePage.xaml";

        /// <summary>
        /// Ends with a question mark, so callers can append query parameters directly without
        /// adding one.
        /// </summary>
        public const string HandleAddingPhoneNumberFromCallLogsPagePath = "/Views/AddPhoneNumberFromHistoryPage.xaml?";
    }
}
