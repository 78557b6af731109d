/*
 * Drives the main settings page. Each time the page is shown, it reads the stored filter settings
 * into private flags and toggle switches. It forwards caller-number links to the add-number page,
 * and sends first-run users, or users who have not read the privacy text, to the privacy page. The
 * toggle handlers keep the private field, the RPC client's bool setting and local storage (through
 * SetMainSettings) in step for each filter. OnNavigatedTo enables the blacklist and keyword
 * switches, and OnNavigatedFrom disables them and pushes the blacklist state to the shell tile. On
 * load the page also fills the phone-book cache and runs a one-time OBA check that can lock input
 * behind a prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Phone.Controls;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI.ViewModels;
using Resource = Nokia.SpamFilter.UI.Resources.Resources;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.UserData;
using Nokia.SpamFilter.UI.Views.UserControls;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class MainPage : BasePhoneApplicationPage
    {
        /// <summary>
        /// Query-string keys. A caller number may arrive under either of the first two, and
        /// OnNavigatedTo forwards it under the first. Any value under the third marks arrival from
        /// the privacy page.
        /// </summary>
        public const string CallerPhoneNumber = "BlockUnblockCallNumber";
        public const string CallerMessageNumber = "BlockUnblockSmsNumber";
        public const string ParamPrivacyHasBeenRead = "pr";

        /// <summary>
        /// Marketplace content identifiers. NavigateToMarketplace picks one according to
        /// AppData.IsChinaVariant.
        /// </summary>
        private readonly string RS_CHINA_PRODUCTID = "YOUR_CHINA_PRODUCT_ID";
        private readonly string RS_ROW_PRODUCTID = "YOUR_ROW_PRODUCT_ID";

        /// <summary>
        /// Set by DetectOBAMap when it locks the page behind its prompt. While it is true,
        /// TurnOnPrivate and EnableLayoutHitTestUnlessObaNotMap leave input blocked, and only the
        /// back key re-enables it.
        /// </summary>
        private bool _obaNotMap;
        /// <summary>
        /// Makes the OBA check in MainPageLoaded run at most once per page instance, even if Loaded
        /// fires again.
        /// </summary>
        private bool _obaNotMapErrorHasShown;
        private string _callerPhoneNumber;
        /// <summary>
        /// These flags mirror the stored settings. The Checked handlers test them to skip redundant
        /// writes when a switch is set in code to a value the flag already holds.
        /// </summary>
        private bool _enableBlacklistFilter;
        private bool _enableKeywordsFilter;
        private bool _privacyHasBeenRead;
        /// <summary>
        /// When true, pressing back updates the tile and terminates the app, because the privacy
        /// page has been removed from the back stack.
        /// </summary>
        private bool _directFromPrivacyPage;
        private bool _checkBoxHasBeenChecked;
        private bool _enableAllowlistFilter;
        private bool _enablePrivateFilter;

        public MainPage()
        {
            InitializeComponent();
            this.Loaded += MainPageLoaded;
            this.BackKeyPress += MainPageBackKeyPress;
        }

        /// <summary>
        /// Does not cancel the event. When arriving straight from the privacy page, it writes the
        /// tile state before terminating so the tile matches the last blacklist setting.
        /// </summary>
        private void MainPageBackKeyPress(object sender, CancelEventArgs e)
        {
            if (_directFromPrivacyPage)
            {
                ShellTileUpdate();
                Application.Current.Terminate();
            }

            if (_obaNotMap)
            {
                LayoutRoot.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Null when the DataContext is not a MainPageViewModel, and OnNavigatedTo calls
        /// ReadCountStatus on it without a check.
        /// </summary>
        public MainPageViewModel ViewModel
        {
            get { return DataContext as MainPageViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Runs on every arrival. It either forwards a caller number to another page, or loads the
        /// settings, cleans the back stack, and redirects to the privacy page when needed.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            SyncBlockedCallAndSMS();

            // The call key wins. The message key is read only when the call key is absent, and its
            // value is then forwarded under the call key.
            if (!NavigationContext.QueryString.TryGetValue(CallerPhoneNumber, out _callerPhoneNumber))
            {
                NavigationContext.QueryString.TryGetValue(CallerMessageNumber, out _callerPhoneNumber);
            }

            // One snapshot serves every read below. Each value is unboxed straight to bool, so
            // stored entries for these keys must be boxed bools or the cast throws.
            Dictionary<string, object> allSettings = AppData.StorageAccessor.GetAllSettings();
            bool enableBlockByBlackList;
            if (allSettings.ContainsKey(Setting.SettingsKeyStr[(int) Setting.SettingItem.BlacklistFilter]))
            {
                enableBlockByBlackList =
                    (bool) allSettings[Setting.SettingsKeyStr[(int) Setting.SettingItem.BlacklistFilter]];
                // The field is set before IsChecked so that the Checked handler, fired by that
                // assignment, sees the flag already true and writes nothing.
                _enableBlacklistFilter = enableBlockByBlackList;
                ToggleSwitchBlacklistFilter.IsChecked = enableBlockByBlackList;
                ToggleSwitchBlacklistFilterStatus(_enableBlacklistFilter);
            }

            if (allSettings.ContainsKey(Setting.SettingsKeyStr[(int) Setting.SettingItem.Private]))
            {
                _enablePrivateFilter = (bool) allSettings[Setting.SettingsKeyStr[(int) Setting.SettingItem.Private]];
            }

            // For example, a number 12345 navigates to HandleAddingPhoneNumberFromCallLogsPagePath
            // followed by "BlockUnblockCallNumber=12345". This page's own setup below is then
            // skipped.
            if (!string.IsNullOrEmpty(_callerPhoneNumber))
            {
                StringBuilder url = new StringBuilder();
                url.Append(ViewPaths.HandleAddingPhoneNumberFromCallLogsPagePath);
                url.Append(CallerPhoneNumber);
                url.Append("=");
                url.Append(_callerPhoneNumber);
                NavigationService.Navigate(new Uri(url.ToString(), UriKind.Relative));
            }
            else
            {
                base.OnNavigatedTo(e);

                string value;
                if (NavigationContext.QueryString.TryGetValue(ParamPrivacyHasBeenRead, out value))
                {
                   // Drops the privacy page from the back stack so that back from here leaves the
                   // app, as handled in MainPageBackKeyPress.
                   NavigationService.RemoveBackEntry();
                   _directFromPrivacyPage = true;
                }

                EnableLayoutHitTest();

                // If any back-stack entry came from the blocked-call or blocked-message external
                // URI, one entry is removed. RemoveBackEntry removes only the newest entry,
                // wherever the match was found.
                bool isFromBlockedCallOrMessage = false;
                //remove cfbcfsms BackStack
                foreach (System.Windows.Navigation.JournalEntry item in NavigationService.BackStack)
                {
                    string uriStr = Uri.UnescapeDataString(item.Source.OriginalString);
                    if (uriStr.Contains(SpamFilterConstants.BlockedCallExternalUri) || uriStr.Contains(SpamFilterConstants.BlockedMessageExternalUri))
                    {
                        isFromBlockedCallOrMessage = true;
                        break;
                    }
                }
                if (isFromBlockedCallOrMessage)
                {
                    NavigationService.RemoveBackEntry();
                }

                if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.KeywordsFilter))
                {
                    StackPanelKeywordsFilter.Visibility = Visibility.Visible;
                }
                else
                {
                    StackPanelKeywordsFilter.Visibility = Visibility.Collapsed;
                }

                bool enableAllowlistFilter;
                //Enable Allow List Settings if feature supported
                if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.WhitelistFilter))
                {
                    // Only a stored value changes the allow-list flag. With no key,
                    // _enableAllowlistFilter keeps its prior value.
                    if (allSettings.ContainsKey(Setting.SettingsKeyStr[(int)Setting.SettingItem.WhitelistFilter]))
                    {
                        enableAllowlistFilter =
                            (bool)allSettings[Setting.SettingsKeyStr[(int)Setting.SettingItem.WhitelistFilter]];
                        _enableAllowlistFilter = enableAllowlistFilter;
                        ToggleSwitchAllowListFilterStatus(_enableAllowlistFilter);
                    }
                }

                bool enableBlockKeywords;
                //Enable BlockByKeyword
                if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.KeywordsFilter))
                {
                    if (allSettings.ContainsKey(Setting.SettingsKeyStr[(int) Setting.SettingItem.KeywordsFilter]))
                    {
                        enableBlockKeywords =
                            (bool) allSettings[Setting.SettingsKeyStr[(int) Setting.SettingItem.KeywordsFilter]];
                        _enableKeywordsFilter = enableBlockKeywords;
                        ToggleSwitchKeywordsFilter.IsChecked = enableBlockKeywords;
                        ToggleSwitchKeywordsFilterStatus(_enableKeywordsFilter);
                    }
                }

                //Has read the privacy or not
                if (allSettings.ContainsKey(Setting.SettingsKeyStr[(int) Setting.SettingItem.PrivacyHasBeenRead]))
                {
                    // A stored false sends the user to the privacy page on every arrival until it
                    // becomes true.
                    _privacyHasBeenRead =
                        (bool) allSettings[Setting.SettingsKeyStr[(int) Setting.SettingItem.PrivacyHasBeenRead]];
                    if (!_privacyHasBeenRead)
                    {
                        NavigationService.Navigate(new Uri(ViewPaths.PrivacyPagePath, UriKind.Relative));
                    }
                }
                else
                {
                    // A missing key marks a first run. Defaults are written before the privacy
                    // page is shown.
                    SetDefaultSettings();
                    NavigationService.Navigate(new Uri(ViewPaths.PrivacyPagePath, UriKind.Relative));
                }

                //Live Tile Checkbox has checked or not
                ReadCheckBoxStatus();

                // Both switches are re-enabled here because OnNavigatedFrom disables them whenever
                // the page is left.
                ViewModel.ReadCountStatus();
                //Set ToggleSwitch IsEnable property
                ToggleSwitchBlacklistFilter.IsEnabled = true;
                ToggleSwitchKeywordsFilter.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets only the label text. The caller updates the flag and the stored value.
        /// </summary>
        private void ToggleSwitchBlacklistFilterStatus(bool status)
        {
            if (status)
            {
                //Content="On"
                ToggleSwitchBlacklistFilter.Content = Resource.MainPage_Text_Filterblacklist_On;
            }
            else
            {
                //Content="Off"
                ToggleSwitchBlacklistFilter.Content = Resource.MainPage_Text_Filterblacklist_Off;
            }
        }

        private void ToggleSwitchAllowListFilterStatus(bool status)
        {
        }

        private void ToggleSwitchKeywordsFilterStatus(bool status)
        {
            if (status)
            {
                //Content="On"
                ToggleSwitchKeywordsFilter.Content = Resource.MainPage_Text_FilterSMS_On;
            }
            else
            {
                //Content="Off"
                ToggleSwitchKeywordsFilter.Content = Resource.MainPage_Text_FilterSMS_Off;
            }
        }

        /// <summary>
        /// Reads storage again instead of reusing OnNavigatedTo's snapshot. A missing key leaves
        /// the previous value.
        /// </summary>
        private void ReadCheckBoxStatus()
        {
            Dictionary<string, object> allSettings = AppData.StorageAccessor.GetAllSettings();
            if (allSettings.ContainsKey(Setting.SettingsKeyStr[(int)Setting.SettingItem.LiveTileCheckBox]))
            {
                _checkBoxHasBeenChecked =
                    (bool)allSettings[Setting.SettingsKeyStr[(int)Setting.SettingItem.LiveTileCheckBox]];
            }
        }

        /// <summary>
        /// Re-reads the live-tile checkbox flag, and calls IsAnyLiveTileCreated only while that
        /// flag is false. The call's result is not used.
        /// </summary>
        private void LiveTileCheck()
        {
            ReadCheckBoxStatus();
            if (_checkBoxHasBeenChecked == false)
            {
                AppData.IsAnyLiveTileCreated();
            }
        }

        private void GoToAdvancedPage()
        {
            NavigationService.Navigate(new Uri(ViewPaths.AdvancedSettingPagePath, UriKind.Relative));
        }

        /// <summary>
        /// Disabling the switches here pairs with re-enabling them at the end of OnNavigatedTo.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            ToggleSwitchBlacklistFilter.IsEnabled = false;
            ToggleSwitchKeywordsFilter.IsEnabled = false;

            ShellTileUpdate();
        }

        protected override void ContactsSearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            base.ContactsSearchCompleted(sender, e);
        }

        /// <summary>
        /// The phone book is loaded only while the shared AppData cache is empty, so later pages
        /// reuse it.
        /// </summary>
        private void MainPageLoaded(object sender, RoutedEventArgs e)
        {
            if (AppData.PhoneBookContacts == null)
            {
                LoadContactsFromPhoneBook();
            }

            if (!_obaNotMapErrorHasShown)
            {
                _obaNotMapErrorHasShown = true;
                DetectOBAMap();
            }
        }

        /// <summary>
        /// The tile reflects only the blacklist flag, not the keyword or private flags.
        /// </summary>
        private void ShellTileUpdate()
        {
            AppData.SetShellTile(_enableBlacklistFilter);
        }

        /// <summary>
        /// Reads the allow-list state from the SettingsViewModel behind the "Locator" application
        /// resource, not from this page's fields.
        /// </summary>
        private bool AllowlistStatus()
        {
            SettingsViewModel settingsViewModel = (Application.Current.Resources["Locator"] as ViewModelLocator).SettingsViewModel;

            return settingsViewModel.AppSettings.ScheduleSection.EnableAllowList;
        }

        /// <summary>
        /// The guard makes setting IsChecked in code a no-op when the flag is already true.
        /// Otherwise it syncs, relabels, pushes true over RPC, and stores all main flags.
        /// </summary>
        private void ToggleSwitchFilterBlacklistChecked(object sender, RoutedEventArgs e)
        {
            if (!_enableBlacklistFilter)
            {
                SyncBlockedCallAndSMS();
                ToggleSwitchBlacklistFilterStatus(true);
                _enableBlacklistFilter = true;
                AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.BlacklistFilter, true);

                SetMainSettings();
            }
        }

        /// <summary>
        /// No guard here, so every Unchecked event writes again. Turning the blacklist off also
        /// turns the private filter off, both over RPC and in the field saved by SetMainSettings.
        /// </summary>
        private void ToggleSwitchFilterBlacklistUnchecked(object sender, RoutedEventArgs e)
        {
            SyncBlockedCallAndSMS();
            ToggleSwitchBlacklistFilterStatus(false);
            _enableBlacklistFilter = false;
            AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.BlacklistFilter, false);
            AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.Private, false);
            _enablePrivateFilter = false;
            SetMainSettings();
        }

        private void ButtonAllowNumberlistTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(ViewPaths.AllowedListPagePath, UriKind.Relative));
        }

        /// <summary>
        /// Same guard pattern as the blacklist switch. The flag is set before the RPC call and the
        /// save.
        /// </summary>
        private void ToggleSwitchFilterKeywordsChecked(object sender, RoutedEventArgs e)
        {
            if (!_enableKeywordsFilter)
            {
                _enableKeywordsFilter = true;
                AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.KeywordsFilter, true);
                ToggleSwitchKeywordsFilterStatus(true);
                SetMainSettings();
            }
        }

        /// <summary>
        /// Unconditionally clears the keyword flag over RPC and in storage.
        /// </summary>
        private void ToggleSwitchFilterKeywordsUnchecked(object sender, RoutedEventArgs e)
        {
            _enableKeywordsFilter = false;
            AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.KeywordsFilter, false);
            ToggleSwitchKeywordsFilterStatus(false);
            SetMainSettings();
        }

        private void ButtonBlockedCallsTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(ViewPaths.BlockedCallsPagePath, UriKind.Relative));
        }

        private void ButtonBlockedMesagesTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(ViewPaths.BlockedThreadsPagePath, UriKind.Relative));
        }

        private void ButtonBlacklistTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(ViewPaths.BlacklistPagePath, UriKind.Relative));
        }

        private void ButtonAdvancedTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri(ViewPaths.AdvancedSettingPagePath, UriKind.Relative));
        }

        /// <summary>
        /// OK runs TurnOnPrivate. Cancel terminates the app through ExitApp.
        /// </summary>
        private void ShowTurnOnPrivateMessageBox()
        {
            MessageBoxPrompt.Show(
                this, Resource.Prompt_Title_BlockPrivateNumer_FromHistory,
                Resource.Prompt_Notes_BlockPrivateNumer_FromHistory,
                Resource.Prompt_Button_Text_Ok,
                Resource.Prompt_Button_Text_Cancel, MessageBoxButton.OKCancel, TurnOnPrivate, ExitApp);

        }

        /// <summary>
        /// Input is restored first unless the OBA prompt has locked the page.
        /// </summary>
        private void TurnOnPrivate()
        {
            if (!_obaNotMap)
            {
                LayoutRoot.IsHitTestVisible = true;
            }

            // The field, the local storage and the toast change only when the RPC call reports
            // success. On failure, nothing local changes.
            bool settingApplied = AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.Private, true);
            if (settingApplied)
            {
                _enablePrivateFilter = true;
                AppData.StorageAccessor.SetSettingValue(new Setting
                {
                    SettingName = Setting.SettingItem.Private,
                    SettingValue = "true"
                });

                ShowToast(Resource.Notification_Text_Trusted);
            }
        }

        private void EnableLayoutHitTest()
        {
            LayoutRoot.IsHitTestVisible = true;
        }

        /// <summary>
        /// Used as the OBA prompt's cancel action. When _obaError is set, the page stays
        /// unresponsive and the content is dimmed to 30% opacity.
        /// </summary>
        private void EnableLayoutHitTestUnlessObaError()
        {
            if (_obaError)
            {
                LayoutRoot.IsHitTestVisible = false;
                ContentPanel.Opacity = 0.3;
            }
            else
            {
                LayoutRoot.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Leaves input blocked while the OBA prompt state holds.
        /// </summary>
        private void EnableLayoutHitTestUnlessObaNotMap()
        {
            if (!_obaNotMap)
            {
                LayoutRoot.IsHitTestVisible = true;
            }
        }

        private void ExitApp()
        {
            Application.Current.Terminate();
        }

        /// <summary>
        /// First-run defaults. The blacklist starts on only when the PrivateFilter feature is
        /// supported. The keyword entry, written only when that feature exists, takes the current
        /// field value, which is false on a fresh page. Private is not written.
        /// </summary>
        private void SetDefaultSettings()
        {
            var keys = new List<Setting.SettingItem>();
            var vals = new List<object>();


            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.PrivateFilter))
            {
                keys.Add(Setting.SettingItem.BlacklistFilter);
                _enableBlacklistFilter = true;
                vals.Add(_enableBlacklistFilter);
            }
            else
            {
                keys.Add(Setting.SettingItem.BlacklistFilter);
                _enableBlacklistFilter = false;
                vals.Add(_enableBlacklistFilter);
            }


            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.KeywordsFilter))
            {
                keys.Add(Setting.SettingItem.KeywordsFilter);
                vals.Add(_enableKeywordsFilter);
            }

            AppData.StorageAccessor.SetAllSettings(keys, vals);
        }

        /// <summary>
        /// Keys and values are parallel lists. Both keyword checks use the same feature test, so
        /// with keywords supported there are three of each (blacklist, private, keywords),
        /// otherwise two.
        /// </summary>
        private void SetMainSettings()
        {
            var keys = new List<Setting.SettingItem>();
            keys.Add(Setting.SettingItem.BlacklistFilter);
            keys.Add(Setting.SettingItem.Private);

            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.KeywordsFilter))
            {
                keys.Add(Setting.SettingItem.KeywordsFilter);
            }

            var vals = new List<object>();
            vals.Add(_enableBlacklistFilter);
            vals.Add(_enablePrivateFilter);

            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.KeywordsFilter))
            {
                vals.Add(_enableKeywordsFilter);
            }

            AppData.StorageAccessor.SetAllSettings(keys, vals);
        }

        /// <summary>
        /// An exception from IsOBALaunched is treated the same as a false result, so the check
        /// never throws out of the Loaded handler.
        /// </summary>
        private void DetectOBAMap()
        {
            bool notLaunched = false;

            try
            {
                if (!AppData.IsOBALaunched())
                {
                    notLaunched = true;
                }
            }
            catch
            {
                notLaunched = true;
            }

            // The prompt appears only when the launch check returned true without throwing and the
            // Dependency feature is supported.
            if (!notLaunched && SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.Dependency))
            {
                _obaNotMap = true;
                // The page is locked to portrait and input is blocked until the prompt's OK or
                // cancel action runs.
                SupportedOrientations = SupportedPageOrientation.Portrait;

                LayoutRoot.IsHitTestVisible = false;

                MessageBoxPrompt.Show(
                    this, Resource.Prompt_Title_OBAVersionNotMapError,
                    Resource.Prompt_Notes_OBAVersionNotMapError, string.Empty,
                    Resource.Prompt_Button_Text_Ok,
                    Resource.Prompt_Button_Text_Cancel, MessageBoxPromptButtonType.OkCancel, NavigateToMarketplace,
                    EnableLayoutHitTestUnlessObaError);
            }
        }

        /// <summary>
        /// Input is re-enabled before the Marketplace task opens, so the page is usable on return.
        /// </summary>
        private void NavigateToMarketplace()
        {
            LayoutRoot.IsHitTestVisible = true;
            MarketplaceDetailTask marketplaceDetailTask = null;

            if (AppData.IsChinaVariant())
            {
                marketplaceDetailTask = new MarketplaceDetailTask
                {
                    ContentIdentifier = RS_CHINA_PRODUCTID,
                    ContentType = MarketplaceContentType.Applications
                };
            }
            else
            {
                marketplaceDetailTask = new MarketplaceDetailTask
                {
                    ContentIdentifier = RS_ROW_PRODUCTID,
                    ContentType = MarketplaceContentType.Applications
                };
            }

            marketplaceDetailTask.Show();
        }

        private void TextScheduleAbstract_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.NavigationService.Navigate(new Uri(ViewPaths.SchedulePagePath, UriKind.Relative));
        }

        /// <summary>
        /// Relabels first, then does nothing more if the schedule settings already enable the allow
        /// list. With an empty allow list, it unchecks the switch again, which fires the Unchecked
        /// handler.
        /// </summary>
        private void ToggleSwitchAllowList_Checked(object sender, RoutedEventArgs e)
        {
            SettingsViewModel settingsViewModel = (Application.Current.Resources["Locator"] as ViewModelLocator).SettingsViewModel;

            ToggleSwitchAllowListFilterStatus(true);

            //Schedule UI already enable Allow List
            if (settingsViewModel.AppSettings.ScheduleSection.EnableAllowList)
            {
                return;
            }

            //Allow list has key-value or not
            if (0 == AppData.GetAllowlistAmount())
            {
                (sender as ToggleSwitch).IsChecked = false;
            }
            else
            {
                // Only a non-empty allow list reaches here. The live-tile check runs before the
                // schedule flag is turned on.
                LiveTileCheck();
                settingsViewModel.AppSettings.ScheduleSection.EnableAllowList = true;
            }
        }

        /// <summary>
        /// Always clears the schedule's allow-list flag, including when Checked reverts the switch
        /// because the list is empty.
        /// </summary>
        private void ToggleSwitchAllowList_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingsViewModel settingsViewModel = (Application.Current.Resources["Locator"] as ViewModelLocator).SettingsViewModel;

            ToggleSwitchAllowListFilterStatus(false);
            settingsViewModel.AppSettings.ScheduleSection.EnableAllowList = false;
        }
    }
}
