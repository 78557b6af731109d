/*
 * Code-behind for a settings page that shows on/off switches for private checking,
 * incoming-message notification, automatic keyword updates and the live tile. OnNavigatedTo calls
 * Show, which loads stored settings into the page's bool fields and switches. The toggle handlers
 * then push each change to the RPC client at once and keep the fields in step. On leaving the
 * page, SaveSettings writes the fields to storage and disables the switches until the next visit
 * re-enables them. Turning private checking on requires the blacklist setting, and turning auto
 * update on goes through a confirmation prompt.
 */
using Microsoft.Phone.Tasks;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.RpcClientPrt;
using Nokia.SpamFilter.UI.Resources;
using Nokia.SpamFilter.UI.Views.UserControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;


namespace Nokia.SpamFilter.UI.Views
{
    public partial class AdvancedSettingPage
    {
        public AdvancedSettingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mirror of each switch's state. The Checked and Unchecked handlers compare against these
        /// to ignore events for a value already held, and SaveSettings persists them.
        /// </summary>
        bool _enablePrivate;
        bool _showNotification;
        bool _enableLivetile;
        /// <summary>
        /// True when turning on auto update must first be confirmed in a prompt. Show sets it from
        /// the switch, EnableUpdate3Party clears it, and turning the switch off sets it again.
        /// </summary>
        bool _requirePopup;
        bool _enableAutoUpdate;
        /// <summary>
        /// Only read from stored settings in Show. No switch on this page changes it.
        /// </summary>
        bool _enableBlacklist;


        #region page navigate

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Show runs before the switches are enabled, so stored values are loaded before the
            // user can interact with them.
            Show();
            ToggleSwitchPrivate.IsEnabled = true;
            ToggleSwitchAcceptNotification.IsEnabled = true;
            ToggleSwitchLivetile.IsEnabled = true;
            ToggleSwitchUpdate3Party.IsEnabled = true;

            // Picks the search icon that contrasts with the current phone theme.
            if (IsLightTheme)
            {
                ImageSearch.Source = new BitmapImage { UriSource = new Uri("/Images/search_black.png", UriKind.Relative) };
            }
            else
            {
                ImageSearch.Source = new BitmapImage { UriSource = new Uri("/Images/search.png", UriKind.Relative) };
            }

            ButtonSearch.NavigateUri = new Uri(ViewPaths.SearchLocationPagePath, UriKind.Relative);
            // ExitAppValue is read only when the key is present. If the lookup throws, the error
            // is ignored and the field keeps its earlier value (null on first use). OnBackKeyPress
            // uses it.
            if (this.NavigationContext.QueryString.ContainsKey(SpamFilterConstants.ExitAppKey))
            {
                try
                {
                    ExitAppValue = this.NavigationContext.QueryString[SpamFilterConstants.ExitAppKey];
                }
                catch
                {
                }
            }

        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            SaveSettings();
        }

        /// <summary>
        /// show the settings
        /// </summary>
        void Show()
        {
            var settingKeys = Setting.SettingsKeyStr;
            
            Dictionary<string, object> settings = AppData.StorageAccessor.GetAllSettings();

            if (settings.ContainsKey(settingKeys[(int)Setting.SettingItem.CheckSmsPublicCache]))
            {
                var status = (bool)settings[settingKeys[(int)Setting.SettingItem.CheckSmsPublicCache]];
                _enablePrivate = status;
                ToggleSwitchPrivate.IsChecked = status;
                ToggleSwitchPrivateStatus(_enablePrivate);
            }

            if (settings.ContainsKey(settingKeys[(int)Setting.SettingItem.NotifyOnIncomingMsg]))
            {
                var status = (bool)settings[settingKeys[(int)Setting.SettingItem.NotifyOnIncomingMsg]];
                _showNotification = status;
                ToggleSwitchAcceptNotification.IsChecked = status;
                ToggleSwitchAcceptNotificationStatus(_showNotification);
            }

            if (settings.ContainsKey(settingKeys[(int)Setting.SettingItem.AutoUpdateKeywords]))
            {
                var status = (bool)settings[settingKeys[(int)Setting.SettingItem.AutoUpdateKeywords]];
                _enableAutoUpdate = status;
                ToggleSwitchUpdate3Party.IsChecked = status;
                ToggleSwitchUpdate3PartyStatus(_enableAutoUpdate);
            }

            if (settings.ContainsKey(settingKeys[(int)Setting.SettingItem.LiveTile]))
            {
                var status = (bool)settings[settingKeys[(int)Setting.SettingItem.LiveTile]];
                _enableLivetile = status;
                ToggleSwitchLivetile.IsChecked = status;
            }
            // The stored live tile value is overridden by whether the tile actually exists. For
            // example, stored true with no tile on the start screen shows the switch as off.
            _enableLivetile = AppData.LiveTileExists(AppData.LiveTileUri);
            ToggleSwitchLivetileStatus(_enableLivetile);
            ToggleSwitchLivetile.IsChecked = _enableLivetile;

            if (settings.ContainsKey(settingKeys[(int)Setting.SettingItem.CheckPhoneBlackList]))
            {
                var status = (bool)settings[settingKeys[(int)Setting.SettingItem.CheckPhoneBlackList]];
                _enableBlacklist = status;
                // Private checking depends on the blacklist. When stored blacklist is false and
                // private is true, the switch is turned off and the service is told false.
                if (!_enableBlacklist && _enablePrivate)
                {
                    ToggleSwitchPrivate.IsChecked = false;
                    ToggleSwitchPrivateStatus(false);
                    AppData.RpcClient.SetBoolSetting((int) Setting.SettingItem.CheckSmsPublicCache, false);
                }
                
            }

            // IsChecked is a nullable bool, so null counts as off. An already-on switch needs no
            // prompt, while an off or null one will prompt when turned on.
            if (ToggleSwitchUpdate3Party.IsChecked != null && ToggleSwitchUpdate3Party.IsChecked.Value)
            {
                _requirePopup = false;
            }
            else
            {
                _requirePopup = true;
            }

          }
        
        /// <summary>
        /// The four Status helpers only set the switch label to the localized On or Off text. They
        /// do not change IsChecked or any field.
        /// </summary>
        void ToggleSwitchPrivateStatus(bool status)
        {
            if (status)
            {
                ToggleSwitchPrivate.Content = UI.Resources.Resources.AdvancedSettingPage_ToggleSwitchPrivate_Header_On;
            }
            else
            {
                ToggleSwitchPrivate.Content = UI.Resources.Resources.AdvancedSettingPage_ToggleSwitchPrivate_Header_Off;
            }
        }

        void ToggleSwitchLivetileStatus(bool status)
        {
            if (status)
            {
                ToggleSwitchLivetile.Content = UI.Resources.Resources.AdvancedSettingPage_ToggleSwitchLivetile_Header_On;
            }
            else
            {
                ToggleSwitchLivetile.Content = UI.Resources.Resources.AdvancedSettingPage_ToggleSwitchLivetile_Header_Off;
            }
        }

        void ToggleSwitchAcceptNotificationStatus(bool status)
        {
            if (status)
            {
                ToggleSwitchAcceptNotification.Content = UI.Resources.Resources.AdvancedSettingPage_ToggleSwitchAcceptNotification_Header_On;
            }
            else
            {
                ToggleSwitchAcceptNotification.Content = UI.Resources.Resources.AdvancedSettingPage_ToggleSwitchAcceptNotification_Header_Off;
            }
        }

        void ToggleSwitchUpdate3PartyStatus(bool status)
        {
            if (status)
            {
                ToggleSwitchUpdate3Party.Content = UI.Resources.Resources.AdvancedSettingPage_ToggleSwitchUpdate3Party_Header_On;
            }
            else
            {
                ToggleSwitchUpdate3Party.Content = UI.Resources.Resources.AdvancedSettingPage_ToggleSwitchUpdate3Party_Header_Off;
            }
        }
        #endregion
        #region toggle switch

        private void ToggleSwitchAcceptNotificationChecked(object sender, RoutedEventArgs e)
        {
            // Returns early when already on, so a Checked event caused by Show does not resend the
            // setting.
            if (_showNotification == true)
                return;

            _showNotification = true;
            AppData.RpcClient.SetBoolSetting((int) Setting.SettingItem.NotifyOnIncomingMsg, true);
            ToggleSwitchAcceptNotificationStatus(true);
        }

        /// <summary>
        /// Has no guard, so every Unchecked event sends false to the service.
        /// </summary>
        private void ToggleSwitchAcceptNotificationUnchecked(object sender, RoutedEventArgs e)
        {
            _showNotification = false;
            AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.NotifyOnIncomingMsg, false);
            ToggleSwitchAcceptNotificationStatus(false);
        }

        void ToggleSwitchPrivateChecked(object sender, RoutedEventArgs e)
        {
            // When the blacklist is off, the switch is forced back off, _enablePrivate stays
            // false, nothing is sent, and a reminder explains why.
            if (_enablePrivate) return;
            if (_enableBlacklist)
            {
                if (_enablePrivate == true)
                {
                    return;
                }
                _enablePrivate = true;
                ToggleSwitchPrivateStatus(true);
                AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.CheckSmsPublicCache, true);    
            }
            else
            {
                ToggleSwitchPrivate.IsChecked = false;
                ToggleSwitchPrivateStatus(false);
                var title = UI.Resources.Resources.Prompt_Title_PrivateReminder;
                var notes = UI.Resources.Resources.Prompt_Notes_PrivateReminder;
                MessageBox(title, notes);

            }
        }
     
        void ToggleSwitchPrivateUnchecked(object sender, RoutedEventArgs e)
        {
            if (_enablePrivate == false)
            {
                return;
            }
            _enablePrivate = false;
            ToggleSwitchPrivateStatus(false);
            AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.CheckSmsPublicCache, false);
        }

        private void ButtonPrivacyTap(object sender, GestureEventArgs e)
        {
            // Opens the privacy page in the phone's web browser.
            var browserTask = new WebBrowserTask { Uri = new Uri("http://www.privacy-info.example")};
            browserTask.Show();
        }

        /// <summary>
        /// Nothing is applied here. The setting changes only if the prompt's OK callback runs
        /// EnableUpdate3Party. When no prompt is required, checking the switch only changes the
        /// switch itself.
        /// </summary>
        void ToggleSwitchUpdate3PartyChecked(object sender, RoutedEventArgs e)
        {
            if (_requirePopup == true)
            {
                ShowEnableUpdate3PartyMessageBox();
            }

        } 

        /// <summary>
        /// Also reached from DisableUpdate3Party, which sets IsChecked to false after a cancelled
        /// prompt. Clearing the switch here sends false and makes the next check prompt again.
        /// </summary>
        void ToggleSwitchUpdate3PartyUnchecked(object sender, RoutedEventArgs e)
        {
            _enableAutoUpdate = false;
            ToggleSwitchUpdate3PartyStatus(false);
            AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.AutoUpdateKeywords, false);
            _requirePopup = true;
        }
        /// <summary>
        /// The new blocked call and message counts are fetched before tile creation so a new tile
        /// starts with current numbers. The tile is created only when none exists, so a second tile
        /// is not pinned.
        /// </summary>
        void ToggleSwitchLiveTileChecked(object sender, RoutedEventArgs e)
        {
            if (_enableLivetile == true)
            {
                return;
            }

             _enableLivetile = true;
             ToggleSwitchLivetileStatus(true);
             AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.LiveTile, true);
             int blockedCalls = AppData.RpcClient.GetNewBlockedCallCount();
             int blockedMessages = AppData.RpcClient.GetNewBlockedMessageCount();
             if (!AppData.LiveTileExists(AppData.LiveTileUri))
             {
                 AppData.CreateLiveTile(blockedCalls, blockedMessages);
             }

        }

        /// <summary>
        /// Removes the pinned tile only if it exists, so turning the switch off when no tile is
        /// pinned only updates the setting.
        /// </summary>
        void ToggleSwitchLiveTileUnchecked(object sender, RoutedEventArgs e)
        {
            if (_enableLivetile == false)
            {
                return;
            }

            _enableLivetile = false;
            ToggleSwitchLivetileStatus(false);
            AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.LiveTile, false);
            if (AppData.LiveTileExists(AppData.LiveTileUri))
            {
                AppData.DeleteLiveTile();
            }
              
        }
        /// <summary>
        /// OK calls EnableUpdate3Party and Cancel calls DisableUpdate3Party.
        /// </summary>
        void ShowEnableUpdate3PartyMessageBox()
        {
            var title = UI.Resources.Resources.Prompt_Title_SetKeywordsUpdate;
            var notes = UI.Resources.Resources.Prompt_Notes_SetKeywordsUpdate;
            MessageBoxPrompt.Show(this, title, notes, MessageBoxButton.OKCancel, EnableUpdate3Party, DisableUpdate3Party);
        }
        void EnableUpdate3Party()
        {
            _enableAutoUpdate = true;
            ToggleSwitchUpdate3PartyStatus(true);
            AppData.RpcClient.SetBoolSetting((int)Setting.SettingItem.AutoUpdateKeywords, true);
            _requirePopup = false;
        }

        /// <summary>
        /// Does not call the RPC client itself. Setting IsChecked to false lets the Unchecked
        /// handler send the change.
        /// </summary>
        void DisableUpdate3Party()
        {
            _enableAutoUpdate = false;
            ToggleSwitchUpdate3Party.IsChecked = false;
            _requirePopup = true;
        }

        /// <summary>
        /// Starts a manual keyword update on the service, whatever the switch state.
        /// </summary>
        void ButtonUpdate3Party(object sender, GestureEventArgs e)
        {
            AppData.RpcClient.StartManully3rdUpdateEngine();  
        }
        #endregion

        void MenuRestore_Click(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// keys and settings are parallel lists, so position i of one pairs with position i of the
        /// other. Adding a setting means adding to both in the same order. Afterwards the switches
        /// are disabled, and OnNavigatedTo enables them again.
        /// </summary>
        private void SaveSettings()
        {
            var keys = new List<Setting.SettingItem>();
            keys.Add(Setting.SettingItem.CheckSmsPublicCache);
            keys.Add(Setting.SettingItem.NotifyOnIncomingMsg);
            keys.Add(Setting.SettingItem.AutoUpdateKeywords);
            keys.Add(Setting.SettingItem.LiveTile);
            var settings = new List<object>();
            settings.Add(_enablePrivate);
            settings.Add(_showNotification);
            settings.Add(_enableAutoUpdate);
            settings.Add(_enableLivetile);
            AppData.StorageAccessor.SetAllSettings(keys, settings);
            ToggleSwitchPrivate.IsEnabled = false;
            ToggleSwitchLivetile.IsEnabled = false;
            ToggleSwitchUpdate3Party.IsEnabled = false;
            ToggleSwitchAcceptNotification.IsEnabled = false;
        }
        private string ExitAppValue = null;
        /// <summary>
        /// Only when the page was opened with the exit marker in its query string does Back save,
        /// end the application and clear the query string. Otherwise, normal back navigation goes
        /// through OnNavigatedFrom, which saves there.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            if (ExitAppValue == SpamFilterConstants.ExitAppValue)
            {
                SaveSettings();
                Application.Current.Terminate();
                this.NavigationContext.QueryString.Clear();
            }

        }
        #region MessageBox
        /// <summary>
        /// Shows an information prompt with only an OK button and no callbacks.
        /// </summary>
        void MessageBox(string Title, string Notes)
        {
            MessageBoxPrompt.Show(this, Title, Notes, MessageBoxButton.OK, null, null);
        }
        #endregion




    }
}
