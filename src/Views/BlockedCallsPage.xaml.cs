/*
 * Code-behind for the page that lists blocked calls. On navigation it inserts one shared list
 * control bound to the view model and refreshes the app bar and the empty-list text. After the
 * phone-book contacts load it shows or refreshes the list. Tap and context-menu handlers open a
 * profile, place a call, delete an entry or toggle the number's blacklist state. On leaving it
 * writes pending blacklist and deletion changes through the view model and detaches the list.
 */
namespace Nokia.SpamFilter.UI.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;

    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Phone.Tasks;
    using Microsoft.Phone.UserData;

    using Nokia.SpamFilter.DataAccess;
    using Nokia.SpamFilter.UI.Models;
    using Nokia.SpamFilter.UI.ViewModels;

    using AppResources = Nokia.SpamFilter.UI.Resources.Resources;

    public partial class BlockedCallsPage : BasePhoneApplicationPage
    {
        #region Non-Public Properties
        /// <summary>
        /// Set when the page was opened through the external blocked-call URI, so the first Back
        /// press goes to the main page instead of leaving the app.
        /// </summary>
        private bool _navigatedFromOBA = false;

        /// <summary>
        /// Copied from the stored Private setting on each navigation; if the key is absent it keeps
        /// its earlier value, which starts as false.
        /// </summary>
        private bool _enablePrivate = false;

        // Indicate the current data item tapped.
        private BlockedCall _tappedBlockedCall;

        /// <summary>
        /// Assigned only when the secondary-tile feature is supported; otherwise it stays null, so
        /// every use is behind the same feature check.
        /// </summary>
        ApplicationBarIconButton PinButton;

        /// <summary>
        /// A local running count of blacklist entries. It is reloaded from AppData on each
        /// navigation, then adjusted by one per block or unblock so the maximum check in UnblockTap
        /// needs no reload.
        /// </summary>
        private int _blackListCount;

        #endregion
        #region Private Properties
        /// <summary>
        /// Static, so all page instances reuse one list control. An element can have only one
        /// parent, so it must be removed from ContentPanel in OnNavigatedFrom before
        /// AddLongListSelector inserts it again.
        /// </summary>
        private static LongListSelector _longListSelector;

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockedCallsPage"/> class.
        /// </summary>
        public BlockedCallsPage()
        {
            InitializeComponent();
            this.BackKeyPress += this.BlockedCallsPageBackKeyPress;
            this.Loaded += this.BlockedCallsPageLoaded;

            this.BuildApplicationBar();
        }


        /// <summary>
        /// Creates the shared list only once, then rebinds its template and items to this page's
        /// view model. It inserts at index 0 so the list sits before the other children of
        /// ContentPanel.
        /// </summary>
        private void AddLongListSelector()
        {
            if (_longListSelector == null)
            {
                _longListSelector = new LongListSelector();
            }
            _longListSelector.ItemTemplate = this.Resources["BlockedCalls"] as DataTemplate;
            _longListSelector.ItemsSource = this.ViewModel.BlockedCalls;
            this.ContentPanel.Children.Insert(0, _longListSelector);
            
        }


        private void RemoveLongListSelector()
        {
            this.ContentPanel.Children.Remove(_longListSelector);
        }

        /// <summary>
        /// Gets the event view model.
        /// </summary>
        /// <value>The event view model.</value>
        public BlockedCallsViewModel ViewModel
        {
            get
            {
                // If DataContext is null, every read creates a new view model that is not stored.
                // If DataContext is some other type, the cast returns null.
                return (this.DataContext ?? new BlockedCallsViewModel()) as BlockedCallsViewModel;
            }
        }

        #endregion

        #region NavigationEventArgs

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The count is reread here so that changes made on other pages are seen before
            // UnblockTap compares it with the maximum.
            this._blackListCount = AppData.GetBlacklistAmount();

            this.AddLongListSelector();
            // The source URI is unescaped first so the external-URI marker is found even when it
            // arrives percent-encoded.
            var uri = Uri.UnescapeDataString(this.NavigationService.CurrentSource.OriginalString);
            if (uri.Contains(SpamFilterConstants.BlockedCallExternalUri))
            {
                _navigatedFromOBA = true;
            }
            this.UpdateApplicationBar();
            // For a new navigation the Loaded handler does the first load. Here only returning
            // navigations refresh: they load contacts if none are cached, or else merge new calls
            // into the existing list.
            if (_navigationMode != NavigationMode.New)
            {
                if (AppData.PhoneBookContacts == null)
                {
                    LoadContactsFromPhoneBook();
                }
                else
                {
                    UpdateBlockedCallView();
                }
            }
            //Setting the content of setting app
            var infoSettings = AppData.StorageAccessor.GetAllSettings();
            if (infoSettings.ContainsKey(Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]))
            {
                _enablePrivate = (bool)infoSettings[Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]];
            }
            // Gives the tilt effect a per-item check so that disabled entries do not tilt. Clear
            // removes it again when the page is left.
            TiltEffect.CanBeginTiltEffect = this.CanBeginTiltEffect;

            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.OmaPushMessage))
            {
                // Opening this page resets the remote counter of new blocked calls, which
                // PinToStartClick also reads for the tile.
                AppData.RpcClient.ResetNewBlockedCallCount();
            }
        }



        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The list is detached before the view model is written to file, so the shared control
            // is free for the next visit even though the writes follow.
            this.SyncBlockedCallAndSMS();

            this.RemoveLongListSelector();
            base.OnNavigatedFrom(e);

            //add and delete from the file
            this.ViewModel.RemoveBlacklistFromFile();
            // Removals are written before additions, and call deletions come last. Keep this order
            // when adding steps.
            this.ViewModel.AddBlacklistToFile();
            this.ViewModel.DeleteCallFromFile();

            // Dropping the blacklist items and the tapped item stops stale entries from surviving
            // into the next visit.
            this.ViewModel.BlacklistItems = null;
            this.Clear();
        }
        #endregion

        #region Event Handlers
        #region Generic: Event Handlers
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            // Closes an open context menu, since it would otherwise stay on screen after the
            // layout rotates.
            this.HideContextMenu();
        }

        protected override void ContactsSearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            base.ContactsSearchCompleted(sender, e);
            // Contacts are now loaded. A returning navigation only merges new data, while a new
            // navigation needs the full first load.
            if (_navigationMode != NavigationMode.New)
            {
                UpdateBlockedCallView();
            }
            else
            {
                ShowBlockedCallView();
            }
        }

        private void BlockedCallsPageLoaded(object sender, RoutedEventArgs e)
        {
            if (AppData.PhoneBookContacts == null)
            {
                // The progress bar is shown only for a new navigation with more than seven raw
                // calls; for example, eight calls show it and seven do not. ShowBlockedCallView
                // turns it off.
                if (_navigationMode == NavigationMode.New && ViewModel.RawBlockedCalls.Count > 7)
                {
                    this.PerformanceProgressBar.IsIndeterminate = true;
                }

                this.LoadContactsFromPhoneBook();
            }
            else
            {
                this.ShowBlockedCallView();
            }
        }

        private void BlockedCallsPageBackKeyPress(object sender, CancelEventArgs e)
        {
            if (this._navigatedFromOBA)
            {
                // The flag is reset first, so after the redirect a later Back press follows normal
                // navigation.
                this._navigatedFromOBA = false;
                e.Cancel = true;
                base.NavigationService.Navigate(new Uri(ViewPaths.MainPagePath, UriKind.Relative));
            }
        }

        private void ShowBlockedCallView()
        {
            // The data is loaded only once per view model; later calls only refresh the app bar,
            // the progress bar and the empty-list state.
            if (!this.ViewModel.IsDataLoaded)
            {
                this.ViewModel.LoadData();
            }

            this.UpdateApplicationBar();
            this.PerformanceProgressBar.IsIndeterminate = false;
            this.HideEmptyList();
        }

        private void UpdateBlockedCallView()
        {
            if (AppData.HasNewBlockedCalls)
            {
                this.ViewModel.AddNewBlockedCalls();
                this.HideEmptyList();
            }

            // A number saved as a contact on another page is applied to its entry here. The static
            // is then cleared so the update runs only once.
            if (!string.IsNullOrEmpty(BlockedCallsViewModel.SaveAsContactPhoneNumber))
            {
                this.ViewModel.UpdateBlockedCall(BlockedCallsViewModel.SaveAsContactPhoneNumber);
                BlockedCallsViewModel.SaveAsContactPhoneNumber = null;
            }
        }

        private void Clear()
        {
            // These are static hooks, so they are cleared on leaving the page to stop them calling
            // into this page afterwards.
            ContextMenu.OwnerHoldHandler = null;
            TiltEffect.CanBeginTiltEffect = null;

            _tappedBlockedCall = null;
        }

        private void HideEmptyList()
        {
            // Exactly one of the empty-list text and the list is visible, chosen by whether the
            // view model holds any blocked calls.
            if (this.ViewModel.BlockedCalls.Count == 0)
            {
                this.TextBlockNoBlockedCalls.Visibility = Visibility.Visible;
                _longListSelector.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.TextBlockNoBlockedCalls.Visibility = Visibility.Collapsed;
                _longListSelector.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Requires _tappedBlockedCall to be set; UnblockTap checks this before calling it.
        /// </summary>
        void UnblockNumber()
        {
            this.ViewModel.UnblockNumber(_tappedBlockedCall.MobileNumber.Number);
            ShowToast(AppResources.Notification_Text_UnblockedFromBlockedList);
        }

        void BlockNumber()
        {
            this.ViewModel.BlockNumber(_tappedBlockedCall.MobileNumber.Number);
            ShowToast(AppResources.Notification_Text_Blocked);
        }

        /// <summary>
        /// Private numbers are not blacklisted per entry. Both private-number prompts only send the
        /// user to the advanced settings page after OK.
        /// </summary>
        void UnBlockPrivateNumber()
        {
            if (MessageBoxResult.OK == MessageBox.Show(
                AppResources.Prompt_Notes_UnblockPrivateNumer_FromBlockedCall,
                 AppResources.Prompt_Title_UnblockPrivateNumer_FromBlockedCall, MessageBoxButton.OKCancel))
            {
                this.NavigationService.Navigate(new Uri(ViewPaths.AdvancedSettingPagePath, UriKind.Relative));
            }
        }

        void BlockPrivateNumber()
        {
            if (MessageBoxResult.OK == MessageBox.Show(
                    AppResources.Prompt_Notes_BlockPrivateNumer_FromHistory,
                    AppResources.Prompt_Title_BlockPrivateNumer_FromHistory, MessageBoxButton.OKCancel))
            {
                this.NavigationService.Navigate(new Uri(ViewPaths.AdvancedSettingPagePath, UriKind.Relative));
            }
        }

        void DeleteAllBlockedCalls()
        {
            this.HideContextMenu();

            // Menu, app bar and empty text are all refreshed after the deletion, because the
            // Delete All item must become disabled once the list is empty.
            this.ViewModel.DeleteBlockedCalls(null);

            this.UpdateApplicationBar();
            this.HideEmptyList();
        }

        private bool IsInBlackList(string number)
        {
            // A null number counts as not blacklisted, and the view model is not asked.
            return number != null && this.ViewModel.InBlacklist(number);
        }

        #endregion

        #region ApplicationBar: Event Handlers

        private void BuildApplicationBar()
        {
            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.SecondaryTile))
            {
                this.PinButton = this.PinToStartButton;
                this.PinButton.Click += this.PinToStartClick;
                this.ApplicationBar.Buttons.Add(this.PinButton);
            }

            // The Delete All item is always the first menu item. UpdateApplicationBar reads it
            // back as MenuItems[0], so menu items must not be inserted before it.
            var deleteAllMenuItem = new ApplicationBarMenuItem { Text = AppResources.AppBar_MenuItem_DeleteAll };
            deleteAllMenuItem.Click += this.DeleteAllClick;
            this.ApplicationBar.MenuItems.Add(deleteAllMenuItem);

            this.ApplicationBar.Mode = ApplicationBarMode.Default;
        }

        private void UpdateApplicationBar()
        {
            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.SecondaryTile))
            {
                // Pinning is disabled while a call tile already exists, which prevents a second
                // tile.
                this.PinButton.IsEnabled = !AppData.LiveTileExists(AppData.LiveTileUriCall);
            }

            var deleteAllMenuItem = this.ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
            // Delete All is only enabled while at least one blocked call is listed.
            deleteAllMenuItem.IsEnabled = this.ViewModel.BlockedCalls.Count != 0;
        }

        private void PinToStartClick(object sender, EventArgs e)
        {
            // The new tile starts with the current count of new blocked calls from the remote
            // client.
            var newBlockedCallCount = AppData.RpcClient.GetNewBlockedCallCount();
            AppData.CreateLiveTileCall(newBlockedCallCount);
        }

        private void DeleteAllClick(object sender, EventArgs e)
        {
            this.DeleteAllBlockedCalls();
        }

        #endregion

        #region Menu: Event Handlers

        private void BlockedCallItemTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only taps that land on a TextBlock are handled; disabled entries ignore taps.
            var tb = e.OriginalSource as TextBlock;
            if (tb != null)
            {
                var blockedCall = tb.DataContext as BlockedCall;
                if (blockedCall != null && blockedCall.IsEnabled)
                {
                    if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.BlockedCallByNumberProfile))
                    {
                        // The number is escaped because it goes in the query string. For example,
                        // "+1 555" becomes "%2B1%20555". The date-time string is passed as it is,
                        // and the origin key tells the profile page it was opened from this list.
                        base.NavigationService.Navigate(new Uri(string.Format("{0}?{1}={2}&{3}={4}&{5}={6}", ViewPaths.ProfilePagePath,
                            ProfilePage.ParamPhoneNumber, Uri.EscapeDataString(blockedCall.MobileNumber.Number), ProfilePage.ParamBlockedDateTime, blockedCall.DisplayBlockedDateTimeString,
                            SpamFilterConstants.FromWhereToProfileKey, (int)SpamFilterConstants.FromWhereToProfile.BlockCallList), UriKind.Relative));
                    }
                }
            }
        }

        private void CallIcon_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var img = sender as System.Windows.Controls.Image;
            if (img != null)
            {
                var blockedCall = img.DataContext as BlockedCall;
                // Disabled entries do not start a call. The display name is set only when it is
                // non-empty, so the dialer shows the bare number otherwise.
                if (blockedCall != null && blockedCall.IsEnabled)
                {
                    var phoneCall = new PhoneCallTask
                    {
                        PhoneNumber = blockedCall.MobileNumber.Number
                    };
                    if (!string.IsNullOrEmpty(blockedCall.DisplayName))
                    {
                        phoneCall.DisplayName = blockedCall.DisplayName;
                    }

                    phoneCall.Show();
                }
            }
        }

        private void DeleteTap(object sender, RoutedEventArgs e)
        {
            // The target is the item recorded by OnOwnerHold; with no held item, nothing is
            // deleted.
            if (this._tappedBlockedCall != null)
            {
                this.ViewModel.DeleteBlockedCall(this._tappedBlockedCall);

                UpdateApplicationBar();
                this.HideEmptyList();
            }
        }

        private void UnblockTap(object sender, RoutedEventArgs e)
        {
            if (_tappedBlockedCall != null)
            {
                // Decision order: a blacklisted number is unblocked; a private number gets a
                // settings prompt; an allowlisted number gets a prompt to open the allowed list;
                // otherwise the number is blocked while below the maximum. Only the first and last
                // paths change _blackListCount.
                if (IsInBlackList(_tappedBlockedCall.MobileNumber.Number))
                {
                    UnblockNumber();
                    _blackListCount--;
                }
                else
                {
                    if (PhoneNumbersUtils.IsPrivateNumber(_tappedBlockedCall.MobileNumber.Number))
                    {
                        if (this._enablePrivate)
                        {
                            UnBlockPrivateNumber();
                        }
                        else
                        {
                            BlockPrivateNumber();
                        }
                        return;
                    }


                    if (AppData.InAllowlist(_tappedBlockedCall.MobileNumber.Number))
                    {
                        if (MessageBoxResult.OK == MessageBox.Show("Allowlist_Removed", "Allowlist_Removed", MessageBoxButton.OKCancel))
                        {
                            this.NavigationService.Navigate(new Uri(ViewPaths.AllowedListPagePath, UriKind.Relative));
                        }
                    }
                    else
                    {
                        // For example, with a maximum of M and a count of M - 1, one block raises
                        // the count to M, and the next attempt shows the limit message without
                        // blocking.
                        if (this._blackListCount >= SpamFilterConstants.MaximumBlacklistItem)
                        {
                            this.ShowBlacklistMoreThanMax();
                            return;
                        }
                        BlockNumber();
                        this._blackListCount++;
                    }
                }
            }
        }

        private void ShowBlacklistMoreThanMax()
        {
            var title = AppResources.Prompt_Title_BlackListAddedOneMoreThanMax;
            var notes = AppResources.Prompt_Notes_BlackListAddedOneMoreThanMax;

            MessageBox.Show(notes, title, MessageBoxButton.OK);
        }

        private void OnOwnerHold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var hyperlinkButton = sender as HyperlinkButton;
            if (hyperlinkButton != null)
            {
                // Records which entry was held so the context-menu handlers can act on it. It also
                // refreshes that entry's blacklist flag from the view model, because the flag may
                // be stale since the list was built.
                this._tappedBlockedCall = hyperlinkButton.DataContext as BlockedCall;
                this._tappedBlockedCall.MobileNumber.InBlacklist =
                    ViewModel.InBlacklist(this._tappedBlockedCall.MobileNumber.Number);
            }
        }

        private void ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            var contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                // The open menu is kept so it can be reached while open; ContextMenuClosed clears
                // it.
                this._contextMenu = contextMenu;
                // The item at index 1 is the block/unblock toggle. Its header is chosen from the
                // held entry's state each time the menu opens.
                var toggleItem = contextMenu.Items[1] as MenuItem;
                if (toggleItem != null)
                {
                    if (this._tappedBlockedCall != null)
                    {
                        // A disabled entry's label follows the Private setting rather than the
                        // blacklist. An enabled entry's label depends on whether its number is
                        // blacklisted.
                        if (!this._tappedBlockedCall.IsEnabled)
                        {
                            if (this._enablePrivate)
                            {
                                toggleItem.Header = AppResources.ContextMenu_Text_UnBlocked;
                            }
                            else
                            {
                                toggleItem.Header = AppResources.ContextMenu_Text_AddToBlacklist;
                            }
                        }
                        else
                        {
                            toggleItem.Visibility = Visibility.Visible;
                            // Check black list
                            if (this.IsInBlackList(this._tappedBlockedCall.MobileNumber.Number))
                            {
                                toggleItem.Header = AppResources.ContextMenu_Text_UnBlocked;
                            }
                            else
                            {
                                toggleItem.Header = AppResources.ContextMenu_Text_AddToBlacklist;
                            }
                        }
                    }
                }
            }
        }

        private void ContextMenuClosed(object sender, RoutedEventArgs e)
        {
            this._contextMenu = null;
        }
        #endregion

        private bool CanBeginTiltEffect(object sender)
        {
            var contentPresenter = sender as ContentPresenter;
            if (contentPresenter != null)
            {
                var blockedCall = contentPresenter.DataContext as BlockedCall;
                if (blockedCall != null)
                {
                    return blockedCall.IsEnabled;
                }
            }

            // Anything that is not a ContentPresenter holding a BlockedCall may tilt; only
            // disabled blocked-call entries are refused.
            return true;
        }
        #endregion
    }
}
