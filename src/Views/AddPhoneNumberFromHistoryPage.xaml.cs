/*
 * Page that takes a caller number from the navigation query string and asks the user what to do
 * with it. OnNavigatedTo stores the number in _callerPhoneNumber, first sending the user to the
 * privacy page if the privacy setting is not yet true. The Loaded handler then uses
 * _callerPhoneNumber to pick one layout, which sets the title, notes, button visibility and
 * _operType. OK_Click switches on that _operType to block the number, open another page or end the
 * app. Back, Cancel and most OK outcomes terminate the application rather than navigating back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI.Resources;
using System.Windows.Controls;
using System.Windows;

namespace Nokia.SpamFilter.UI.Views
{
	public partial class AddPhoneNumberFromHistoryPage : BasePhoneApplicationPage
	{
        /// <summary>
        /// Query-string key under which the caller number arrives; read in OnNavigatedTo.
        /// </summary>
        private const string CallerPhoneNumber = "BlockUnblockCallNumber";
        private string _callerPhoneNumber;
        /// <summary>
        /// Set by whichever Show...Layout method ran last and read only by OK_Click, so it decides
        /// what OK does.
        /// </summary>
        private OperType _operType;

		public AddPhoneNumberFromHistoryPage()
		{
			this.InitializeComponent();

			this.Loaded += AddPhoneNumberFromHistoryPage_Loaded;
			this.BackKeyPress += AddPhoneNumberFromHistoryPage_BackKeyPress;

			return;
		}

        /// <summary>
        /// Back terminates the whole app instead of returning to a previous page.
        /// </summary>
        private void AddPhoneNumberFromHistoryPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            ExitApp();
        }

        /// <summary>
        /// Depends on OnNavigatedTo having already filled _callerPhoneNumber; with a null or empty
        /// number no layout is chosen and the page keeps its XAML defaults.
        /// </summary>
        private void AddPhoneNumberFromHistoryPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_callerPhoneNumber) == false)
            {
                // Private numbers are checked first because OnNavigatedTo leaves them unstripped,
                // and no list lookup is attempted for them.
                if (PhoneNumbersUtils.IsPrivateNumber(_callerPhoneNumber))
                {
                    this.ShowPrivateHandleLayout();
                    return;
                }

                //no Allowed List Feature
                if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.AllowedList) == false)
                {
                    if (AppData.InBlacklist(_callerPhoneNumber))
                    {
                        this.ShowInBlacklistLayout();
                    }
                    else if (AppData.GetBlacklistAmount() >= SpamFilterConstants.MaximumBlacklistItem)
                    {
                        this.ShowBlacklistOverflowLayout();
                    }
                    else
                    {
                        this.ShowAddToBlacklistLayout();
                    }
                }
                else //have Allowed List Feature
                {
                    // An allowlisted number wins over the blacklist check, so a number in both
                    // lists gets the allowlist layout.
                    if (AppData.InAllowlist(_callerPhoneNumber))
                    {
                        this.ShowInAllowlistLayout();
                    }
                    else if (AppData.InBlacklist(_callerPhoneNumber))
                    {
                        this.ShowInBlacklistLayout();
                    }
                    else if (AppData.GetBlacklistAmount() >= SpamFilterConstants.MaximumBlacklistItem)
                    {
                        this.ShowBlacklistOverflowLayout();
                    }
                    else
                    {
                        this.ShowAddToBlacklistLayout();
                    }
                }
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A missing or false privacy setting sends the user to the privacy page; the query
            // string is still read below.
            if (this.IsPrivacyHasBeenReadOn() == false)
            {
                // Builds a relative URI of the form path?key=value, the same shape used by the
                // other two navigation helpers.
                StringBuilder uriBuilder = new StringBuilder();
                uriBuilder.Append(ViewPaths.PrivacyPagePath);
                uriBuilder.Append("?");
                uriBuilder.Append(SpamFilterConstants.ExitAppKey);
                uriBuilder.Append("=");
                uriBuilder.Append(SpamFilterConstants.ExitAppValue);

                this.NavigationService.Navigate(new System.Uri(uriBuilder.ToString(), UriKind.Relative));
            }

            // TryGetValue leaves _callerPhoneNumber null when the key is absent, so Loaded then
            // skips all layouts.
            this.NavigationContext.QueryString.TryGetValue(AddPhoneNumberFromHistoryPage.CallerPhoneNumber, out _callerPhoneNumber);
            // Only non-private numbers have symbols removed, so the stored number matches the form
            // kept in the lists.
            if (PhoneNumbersUtils.IsPrivateNumber(_callerPhoneNumber) == false)
            {
                _callerPhoneNumber = PhoneNumbersUtils.RemovePhoneNumberSymbol(_callerPhoneNumber);
            }
        }

        /// <summary>
        /// Returns true only when the key exists and its stored value is true; a missing key gives
        /// false, and a non-bool value would make the cast throw.
        /// </summary>
        private bool IsPrivacyHasBeenReadOn()
        {
            Dictionary<string, object> settings = AppData.StorageAccessor.GetAllSettings();

            string key = Setting.SettingsKeyStr[(int)Setting.SettingItem.PrivacyHasBeenRead];

            if (settings.ContainsKey(key) && (bool)settings[key])
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the advanced settings page, where private-number blocking is switched, with the
        /// same exit parameter as the other navigations.
        /// </summary>
        private void SwitchOnBlockPrivateNumber()
        {
            StringBuilder uriBuilder = new StringBuilder();
            uriBuilder.Append(ViewPaths.AdvancedSettingPagePath);
            uriBuilder.Append("?");
            uriBuilder.Append(SpamFilterConstants.ExitAppKey);
            uriBuilder.Append("=");
            uriBuilder.Append(SpamFilterConstants.ExitAppValue);

            this.NavigationService.Navigate(new System.Uri(uriBuilder.ToString(), UriKind.Relative));
        }

        private void ShowInBlacklistLayout()
        {
            this.Title.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_ContactInBlacklist_FromHistory;
            this.Notes.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_ContactInBlacklist_FromHistory;

            this.OK.Visibility = Visibility.Visible;
            this.Cancel.Visibility = Visibility.Collapsed;

            // OK on this layout only exits, so Cancel is hidden.
            _operType = OperType.AllreadyInBlacklist;
        }

        private void ShowInAllowlistLayout()
        {
            this.Title.Text = "Allowlist_Removed";
            this.Notes.Text = "Allowlist_Removed";

            this.OK.Visibility = Visibility.Visible;
            this.Cancel.Visibility = Visibility.Visible;

            _operType = OperType.AllreadyInAllowlist;
        }

        /// <summary>
        /// Used when OK is pressed for a number already in the allowed list.
        /// </summary>
        private void NavigateToAllowList()
        {
            StringBuilder uriBuilder = new StringBuilder();
            uriBuilder.Append(ViewPaths.AllowedListPagePath);
            uriBuilder.Append("?");
            uriBuilder.Append(SpamFilterConstants.ExitAppKey);
            uriBuilder.Append("=");
            uriBuilder.Append(SpamFilterConstants.ExitAppValue);

            this.NavigationService.Navigate(new System.Uri(uriBuilder.ToString(), UriKind.Relative));
        }

        private void ShowPrivateHandleLayout()
        {
            // Defaults to false, so a missing Private setting is treated as blocking being off and
            // the enable prompt is shown.
            bool blockPrivateNumber = false;

            Dictionary<string, object> settings = AppData.StorageAccessor.GetAllSettings();
            if (settings.ContainsKey(Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]))
            {
                blockPrivateNumber = (bool)settings[Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]];
            }

            if (blockPrivateNumber == false)
            {
                this.Title.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_BlockPrivateNumer_FromHistory;
                this.Notes.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_BlockPrivateNumer_FromHistory;

                this.OK.Visibility = Visibility.Visible;
                this.Cancel.Visibility = Visibility.Visible;

                _operType = OperType.EnablePrivateBlock;
            }
            else
            {
                this.Title.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_BlockPrivateNumerAllreadyOn_FromHistory;
                this.Notes.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_BlockPrivateNumerAllreadyOn_FromHistory;

                this.OK.Visibility = Visibility.Visible;
                // Nothing left to decide, so only OK is shown and it exits.
                this.Cancel.Visibility = Visibility.Collapsed;

                _operType = OperType.AllreadyEnabledPrivateBlock;
            }
        }

        private void ShowAddToBlacklistLayout()
        {
            this.Title.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_AddNumberToBlacklist_FromHistory;
            this.Notes.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_AddNumberToBlacklist_FromHistory;

            this.OK.Visibility = Visibility.Visible;
            this.Cancel.Visibility = Visibility.Visible;

            // Only this layout makes OK call BlockPhoneNumber.
            _operType = OperType.AddToBlackList;
        }

        private void ShowBlacklistOverflowLayout()
        {
            this.Title.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_BlackListAddedOneMoreThanMax;
            this.Notes.Text = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_BlackListAddedOneMoreThanMax;

            this.OK.Visibility = Visibility.Visible;
            // The list is full, so OK only exits.
            this.Cancel.Visibility = Visibility.Collapsed;

            _operType = OperType.BlacklistOverflow;
        }

        /// <summary>
        /// With an empty number nothing is stored or notified, but the app still terminates.
        /// </summary>
        private void BlockPhoneNumber()
        {
            if (string.IsNullOrEmpty(_callerPhoneNumber) == false)
            {
                // Runs before the new entry is written to storage.
                this.SyncBlockedCallAndSMS();

                List<BlacklistItem> blacklistItems = new List<BlacklistItem>();
                blacklistItems.Add(new BlacklistItem()
                {
                    PhoneNumber = _callerPhoneNumber
                });
                // The number is stored before the notification, so it stays stored even when the
                // notification returns false.
                AppData.StorageAccessor.AddBlacklist(blacklistItems);

                // The whitelist check and removal only happen when this notification returns true.
                if (AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, true, PhoneNumbersUtils.RemovePhoneNumberSymbol(_callerPhoneNumber)))
                {
                    // IsSameNumber is used instead of string equality, so a whitelist entry
                    // written in another format can still match.
                    if (AppData.RawWhitelist != null && AppData.RawWhitelist.Any(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, _callerPhoneNumber)))
                    {
                        // This notification uses NormalizePhoneNumber, while the one above uses
                        // RemovePhoneNumberSymbol. Both calls receive the same caller number.
                        AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, false, AppData.NormalizePhoneNumber(_callerPhoneNumber));

                        List<WhitelistItem> whitelistItems = new List<WhitelistItem>();
                        whitelistItems.Add(new WhitelistItem()
                        {
                            PhoneNumber = _callerPhoneNumber
                        });
                        AppData.StorageAccessor.RemoveWhitelist(whitelistItems);
                    }
                }

                // The toast appears whether or not the notification succeeded.
                this.ShowToast(Nokia.SpamFilter.UI.Resources.Resources.Notification_Text_Blocked);
            }

            this.ExitApp();
        }

        private void ExitApp()
        {
            // Terminate ends the process directly, so no further page events are handled after it.
            Application.Current.Terminate();
            return;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.ExitApp();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // AllreadyInBlacklist has no body and falls through to the BlacklistOverflow case, so
            // both exit the app.
            switch (_operType)
            {
                case OperType.AddToBlackList:
                    {
                        this.BlockPhoneNumber();
                    }
                    break;
                case OperType.AllreadyInBlacklist:

                case OperType.BlacklistOverflow:
                    {
                        this.ExitApp();
                    }
                    break;
                case OperType.AllreadyInAllowlist:
                    {
                        this.NavigateToAllowList();
                    }
                    break;
                case OperType.EnablePrivateBlock:
                    {
                        this.SwitchOnBlockPrivateNumber();
                    }
                    break;
                case OperType.AllreadyEnabledPrivateBlock:
                    {
                        this.ExitApp();
                    }
                    break;
                // Any value without a case leaves the page open and does nothing.
                default:
                    break;
            }
        }
	}
}
