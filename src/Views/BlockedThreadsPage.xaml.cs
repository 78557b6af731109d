using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Controls;
using Microsoft.Phone.UserData;
using System.Collections.Generic;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI.ViewModels;
using AppResources = Nokia.SpamFilter.UI.Resources.Resources;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class BlockedThreadsPage : BasePhoneApplicationPage
    {
        /// <summary>
        /// Indicates whether navigated from OneBoxActivation.
        /// </summary>
        private bool _navigatedFromOBA = false;

        /// <summary>
        /// The current tapped blocked message item.
        /// </summary>
        private BlockedMessage _tappedBlockedMessage = null;

        /// <summary>
        /// A "Pin To Start" button from application bar.
        /// </summary>
        private ApplicationBarIconButton PinButton;

        /// <summary>
        /// Indicates whether enable block private or not.
        /// </summary>
        private bool _enablePrivate = false;

        /// <summary>
        /// The list that shows the blocked threads.
        /// </summary>
        private static LongListSelector _longListSelector;

        /// <summary>
        /// Gets this page's ViewModel object.
        /// </summary>
        public BlockedThreadsViewModel ViewModel
        {
            // When no DataContext is set, every call returns a new, empty view model. Changes made
            // through one such call are lost on the next call.
            get { return (DataContext ?? new BlockedThreadsViewModel()) as BlockedThreadsViewModel; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BlockedThreadsPage()
        {
            InitializeComponent();

            BackKeyPress += BlockedMessagesPageBackKeyPress;
            Loaded += BlockedMessagesPageLoaded;

            BuildApplicationBar();
        }

        /// <summary>
        /// Shows the LongListSelector.
        /// </summary>
        private void AddLongListSelector()
        {
            // The selector is static and is reused by every instance of this page. It is taken out
            // of ContentPanel on each navigation away, because one element cannot have two parents
            // when another instance inserts it again.
            if (null == _longListSelector)
            {
                _longListSelector = new LongListSelector();
            }
            _longListSelector.ItemTemplate = Resources["BlockedMessages"] as DataTemplate;
            _longListSelector.ItemsSource = ViewModel.BlockedThreads;
            // The list is inserted at index 0 so it sits beneath the empty-list text and the
            // progress bar, which are declared later in ContentPanel and so draw on top of it.
            ContentPanel.Children.Insert(0, _longListSelector);
            _longListSelector.Margin = new Thickness(-7,0,0,0);
        }

        /// <summary>
        /// Removes the LongListSelector.
        /// </summary>
        private void RemoveLongListSelector()
        {
            ContentPanel.Children.Remove(_longListSelector);
        }

        /// <summary>
        /// This method is invoked when the page has just been navigated to.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            AddLongListSelector();

            // The query is unescaped first so that an encoded activation URI still matches the
            // plain marker text.
            string source = Uri.UnescapeDataString(NavigationService.CurrentSource.OriginalString);
            if (source.Contains(SpamFilterConstants.BlockedMessageExternalUri))
                _navigatedFromOBA = true;

            UpdateApplicationBar();

            // On a new navigation, the Loaded handler loads the contacts and builds the view. On
            // Back or Refresh, the pending changes recorded while the user was away are applied
            // here instead.
            if (NavigationMode.New != _navigationMode)
            {
                if (null == AppData.PhoneBookContacts)
                    LoadContactsFromPhoneBook();
                else
                    UpdateBlockedThreadView();
            }
            // The private-number blocking flag keeps its previous value when the setting key is
            // absent. Both branches below assign the stored value unchanged.
            Dictionary<string, object> allSettings = AppData.StorageAccessor.GetAllSettings();
            if (allSettings.ContainsKey(Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]))
            {
                bool enablePrivate;
                if ((enablePrivate = (bool)allSettings[Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]]) == true)
                    _enablePrivate = enablePrivate;
                else
                    _enablePrivate = enablePrivate;
            }

            // Set the event handler of the context menu.
            ContextMenu.OwnerHoldHandler = OnOwnerHold;

            // Set the filter of the tilt effect.
            TiltEffect.CanBeginTiltEffect = CanBeginTiltEffect;

            // Opening the list counts as seeing the new blocked messages, so the tile's counter is
            // reset only when the tile feature exists.
            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.BlockedListViewTile))
            {
                AppData.RpcClient.ResetNewBlockedMessageCount();
            }
        }

        /// <summary>
        /// This method is invoked when the page is being navigated when navigating away from itself.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Sync up the blocked number calls and messages.
            SyncBlockedCallAndSMS();

            // The selector must leave the panel before the page is gone, because the next instance
            // inserts the same static control.
            RemoveLongListSelector();

            base.OnNavigatedFrom(e);

            // Delete unreferenced to this class from file system.
            ViewModel.DeleteThreadFromFile();

            // These lists are released so a page kept on the back stack does not hold them. They
            // are expected to be reloaded before they are read again.
            ViewModel.BlacklistItems = null;
            ViewModel.WhitelistItems = null;
            ViewModel.RawBlockedMessages = null;

            // The static ContextMenu and TiltEffect hooks point at this instance. They are
            // detached here so that pages the user has left stop receiving the callbacks.
            Clear();
        }

        /// <summary>
        /// Custom method to be invoked when the OrientationChanged event occurs.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
            // The open menu is closed on rotation, because its position was computed for the old
            // orientation.
            HideContextMenu();
        }

        /// <summary>
        /// Handles the completion of the contacts search.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void ContactsSearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            base.ContactsSearchCompleted(sender, e);
            // This mirrors OnNavigatedTo. A returning navigation applies incremental updates, and
            // a first visit does a full load.
            if (_navigationMode != NavigationMode.New)
                UpdateBlockedThreadView();
            else
                ShowBlockedThreadView();
        }

        /// <summary>
        /// Intercepts the back button's click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlockedMessagesPageBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When the page was opened by an activation URI, Back goes to the main page rather
            // than leaving the app. The flag is cleared first so that the next Back press behaves
            // normally.
            if (_navigatedFromOBA)
            {
                _navigatedFromOBA = false;
                e.Cancel = true;
                NavigationService.Navigate(new System.Uri(ViewPaths.MainPagePath, System.UriKind.Relative));
            }
        }

        /// <summary>
        /// Handles the Loaded event of the page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlockedMessagesPageLoaded(object sender, RoutedEventArgs e)
        {
            if (null == AppData.PhoneBookContacts) // Contacts are not loaded yet.
            {
                // The spinner is shown only on a first visit with more than 5 raw blocked
                // messages, where the contacts search is expected to be slow.
                // ContactsSearchCompleted then shows the view, which turns the spinner off.
                if (NavigationMode.New == _navigationMode && ViewModel.RawBlockedMessages.Count > 5) // Count of the total blocked number.
                {
                    PerformanceProgressBar.IsIndeterminate = true;
                }
                LoadContactsFromPhoneBook();
                return;
            }
            ShowBlockedThreadView();
        }

        /// <summary>
        /// Show the blocked number page.
        /// </summary>
        private void ShowBlockedThreadView()
        {
            // LoadData runs only once per view model. Later refreshes go through
            // UpdateBlockedThreadView.
            if (!ViewModel.IsDataLoaded)
                ViewModel.LoadData();

            PerformanceProgressBar.IsIndeterminate = false;
            UpdatePageLayout();
        }

        /// <summary>
        /// Updates the UI for the page.
        /// </summary>
        private void UpdatePageLayout()
        {
            UpdateApplicationBar();
            HideEmptyList();
        }

        /// <summary>
        /// Updates blocked number page including a new message if necessary.
        /// </summary>
        private void UpdateBlockedThreadView()
        {
            // Each static field is a one-shot change left by another page. It is cleared after it
            // is applied so it is not applied again on a later return.
            if (!string.IsNullOrEmpty(BlockedThreadsViewModel.RemovedThreadPhoneNumber))
            {
                ViewModel.RemoveThread(BlockedThreadsViewModel.RemovedThreadPhoneNumber);
                BlockedThreadsViewModel.RemovedThreadPhoneNumber = null;
            }

            if (!string.IsNullOrEmpty(BlockedThreadsViewModel.RemovedMessageId))
            {
                ViewModel.RemovePrivateThread(BlockedThreadsViewModel.RemovedMessageId);
                BlockedThreadsViewModel.RemovedMessageId = null;
            }

            if (!string.IsNullOrEmpty(BlockedThreadsViewModel.HasReadThreadId))
            {
                ViewModel.UpdateBlockedThreadToRead(BlockedThreadsViewModel.HasReadThreadId);
                BlockedThreadsViewModel.HasReadThreadId = null;
            }

            if (!string.IsNullOrEmpty(BlockedThreadsViewModel.SaveAsContactPhoneNumber))
            {
                ViewModel.UpdateBlockedThread(BlockedThreadsViewModel.SaveAsContactPhoneNumber);
                BlockedThreadsViewModel.SaveAsContactPhoneNumber = null;
            }

            // A replacement happens only when both halves are set. A lone DeletedMessage or a lone
            // ReplacedMessage stays pending.
            if (null != BlockedThreadsViewModel.DeletedMessage && null != BlockedThreadsViewModel.ReplacedMessage)
            {
                ViewModel.UpdateBlockedThread(BlockedThreadsViewModel.DeletedMessage, BlockedThreadsViewModel.ReplacedMessage);
                BlockedThreadsViewModel.DeletedMessage = null;
                BlockedThreadsViewModel.ReplacedMessage = null;
            }

            // New messages are merged in place. Without new messages, an unread flag forces a full
            // reload. Either path clears the unread flag so the next return does not repeat the
            // work.
            if (AppData.HasNewBlockedMessages)
            {
                ViewModel.AddNewThreads();
                HideEmptyList();
                StorageAccessor.HasUnreadMsg = false;
            }
            else if (StorageAccessor.HasUnreadMsg)
            {
                ViewModel.LoadData();
                HideEmptyList();
                StorageAccessor.HasUnreadMsg = false;
            }
        }

        /// <summary>
        /// Deletes all threads.
        /// </summary>
        private void DeleteAllThreads()
        {
            // A null argument is passed for the delete-all case.
            ViewModel.DeleteThreads(null);
            UpdatePageLayout();
        }

        /// <summary>
        /// Removes a phone number from blocked list.
        /// </summary>
        private void UnblockPhoneNumber()
        {
            if (null != _tappedBlockedMessage)
            {
                // IsEnabled is false for private-number threads. They have no usable number, so
                // the user is sent to the settings page instead.
                if (!_tappedBlockedMessage.IsEnabled)
                {
                    UnBlockPrivateNumber();
                    return;
                }
                ViewModel.UnblockNumber(_tappedBlockedMessage.MobileNumber.Number);
                ShowToast(AppResources.Notification_Text_UnblockedFromBlockedList);
            }
        }

        /// <summary>
        /// Adds a phone number to blocked list.
        /// </summary>
        private void BlockPhoneNumber()
        {
            if (null != _tappedBlockedMessage)
            {
                if (!_tappedBlockedMessage.IsEnabled)
                {
                    BlockPrivateNumber();
                    return;
                }
                // Nothing is added when the list is full. IsBlockListFull is assumed to tell the
                // user.
                if (IsBlockListFull())
                    return;
                ViewModel.BlockNumber(_tappedBlockedMessage.MobileNumber.Number);
                ShowToast(AppResources.Notification_Text_Blocked);
            }
        }

        /// <summary>
        /// Adds a phone number to the whitelist.
        /// </summary>
        private void TrustNumber()
        {
            if (null != _tappedBlockedMessage)
            {
                ViewModel.TrustPhoneNumber(_tappedBlockedMessage.MobileNumber.Number);
                ShowToast(AppResources.Notification_Text_Trusted);
            }
        }

        /// <summary>
        /// Deletes a thread.
        /// </summary>
        private void DeleteThread()
        {
            if (null != _tappedBlockedMessage)
            {
                ViewModel.DeleteThread(_tappedBlockedMessage);
                UpdateApplicationBar();
                HideEmptyList();
            }
        }

        /// <summary>
        /// Clears the fields.
        /// </summary>
        private void Clear()
        {
            ContextMenu.OwnerHoldHandler = null;
            TiltEffect.CanBeginTiltEffect = null;
            _tappedBlockedMessage = null;
        }

        private void UnBlockPrivateNumber()
        {
            // Private numbers cannot be unblocked one by one. After the user confirms with OK, the
            // app opens the advanced settings, where the option can be changed.
            MessageBoxResult msgboxResult = MessageBox.Show(AppResources.Prompt_Notes_UnblockPrivateNumer_FromBlockedCall,
                      AppResources.Prompt_Title_UnblockPrivateNumer_FromBlockedCall, MessageBoxButton.OKCancel);
            if (MessageBoxResult.OK == msgboxResult)
            {
                NavigationService.Navigate(new Uri(ViewPaths.AdvancedSettingPagePath, UriKind.Relative));
            }
        }

        private void BlockPrivateNumber()
        {
            MessageBoxResult msgboxResult = MessageBox.Show(AppResources.Prompt_Notes_BlockPrivateNumer_FromHistory,
                AppResources.Prompt_Title_BlockPrivateNumer_FromHistory, MessageBoxButton.OKCancel);
            if (MessageBoxResult.OK == msgboxResult)
            {
                NavigationService.Navigate(new Uri(ViewPaths.AdvancedSettingPagePath, UriKind.Relative));
            }
        }

        /// <summary>
        /// Hides the TextBlock control when blocked message list is empty.
        /// </summary>
        private void HideEmptyList()
        {
            // The empty text and the list are kept mutually exclusive. This needs
            // AddLongListSelector to have run first, because _longListSelector is otherwise null.
            if (0 == ViewModel.BlockedThreads.Count)
            {
                TextBlockNoBlockedMessages.Visibility = Visibility.Visible;
                _longListSelector.Visibility = Visibility.Collapsed;
                return;
            }
            TextBlockNoBlockedMessages.Visibility = Visibility.Collapsed;
            _longListSelector.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Tap event on blocked number list item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlockedMessageItemTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only taps that land on a TextBlock inside an item open the thread. Taps on padding
            // or on other parts of the template are ignored.
            TextBlock tb = (e.OriginalSource as TextBlock);
            if (null != tb)
            {
                BlockedMessage bm = (tb.DataContext as BlockedMessage);
                if (bm != null)
                {
                    // Pending new threads are merged before leaving, so the list is current when
                    // the user comes back.
                    if (AppData.HasNewBlockedMessages)
                    {
                        ViewModel.AddNewThreads();
                        HideEmptyList();
                    }
                    // The thread page receives the number as "pn" and the item id as "id", which
                    // builds a URI like ".../BlockedMessagesInThreadPage.xaml?pn=123&id=7".
                    NavigationService.Navigate(new Uri(String.Format("{0}?{1}={2}&{3}={4}", ViewPaths.BlockedMessagesInThreadPagePath, BlockedMessagesInThreadPage.ParamPhoneNumber, bm.MobileNumber.Number, BlockedMessagesInThreadPage.ParamSMSId, bm.Id), UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Ownor hold event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOwnerHold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HyperlinkButton hpb = (sender as HyperlinkButton);
            if (null != hpb)
            {
                // The hold happens before the menu opens. The whitelist and blacklist state is
                // refreshed here so ContextMenuOpened can read it from the item.
                _tappedBlockedMessage = hpb.DataContext as BlockedMessage;
                _tappedBlockedMessage.MobileNumber.NotInWhitelist = !ViewModel.InWhitelist(_tappedBlockedMessage.MobileNumber.Number);
                _tappedBlockedMessage.MobileNumber.InBlacklist = ViewModel.InBlacklist(_tappedBlockedMessage.MobileNumber.Number);
            }
        }

        /// <summary>
        /// Show context menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = (sender as ContextMenu);
            if (null != cm)
            {
                _contextMenu = cm;
                // The menu items are found by position: 1 is trust, 2 is unblock, 3 is block, and
                // 0 is left alone. Reordering the menu in XAML breaks this.
                MenuItem miTrust = cm.Items[1] as MenuItem;
                MenuItem miUnblock = cm.Items[2] as MenuItem;
                MenuItem miBlock = cm.Items[3] as MenuItem;

                if (null != _tappedBlockedMessage)
                {
                    // For private numbers, the global private-blocking setting chooses between the
                    // block and unblock entries. Trust is never offered for them.
                    if (!_tappedBlockedMessage.IsEnabled)
                    {
                        if (_enablePrivate)
                        {
                            miUnblock.Visibility = System.Windows.Visibility.Visible;
                            miBlock.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            miUnblock.Visibility = System.Windows.Visibility.Collapsed;
                            miBlock.Visibility = System.Windows.Visibility.Visible;
                        }
                        miTrust.Visibility = System.Windows.Visibility.Collapsed;
                        return;
                    }
                    // A message blocked by the blacklist rule never offers trust. The number's
                    // current blacklist membership decides between unblock and block.
                    if (_tappedBlockedMessage.BlockedBy.Contains("bl"))
                    {
                        miTrust.Visibility = System.Windows.Visibility.Collapsed;
                        if (_tappedBlockedMessage.MobileNumber.InBlacklist)
                        {
                            miUnblock.Visibility = System.Windows.Visibility.Visible;
                            miBlock.Visibility = System.Windows.Visibility.Collapsed;
                            return;
                        }
                        miUnblock.Visibility = System.Windows.Visibility.Collapsed;
                        miBlock.Visibility = System.Windows.Visibility.Visible;
                        return;
                    }
                    // From here on, the checks are made in order: blacklisted numbers get unblock,
                    // numbers not in the whitelist get trust, and everything else gets block.
                    if (_tappedBlockedMessage.MobileNumber.InBlacklist)
                    {
                        miUnblock.Visibility = System.Windows.Visibility.Visible;
                        miTrust.Visibility = System.Windows.Visibility.Collapsed;
                        miBlock.Visibility = System.Windows.Visibility.Collapsed;
                        return;
                    }
                    if (_tappedBlockedMessage.MobileNumber.NotInWhitelist)
                    {
                        miTrust.Visibility = System.Windows.Visibility.Visible;
                        miBlock.Visibility = System.Windows.Visibility.Collapsed;
                        miUnblock.Visibility = System.Windows.Visibility.Collapsed;
                        return;
                    }
                    miUnblock.Visibility = System.Windows.Visibility.Collapsed;
                    miTrust.Visibility = System.Windows.Visibility.Collapsed;
                    miBlock.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        void ContextMenuClosed(object sender, RoutedEventArgs e)
        {
            _contextMenu = null;
        }

        /// <summary>
        /// Delete a thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteMenuItemTap(object sender, RoutedEventArgs e)
        {
            if (null != _tappedBlockedMessage)
                DeleteThread();
        }

        /// <summary>
        /// Adds a phone number to the whitelist.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrustMenuItemTap(object sender, RoutedEventArgs e)
        {
            if (null != _tappedBlockedMessage)
                TrustNumber();
        }

        /// <summary>
        /// Removes a phone number from blocked list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnblockMenuItemTap(object sender, RoutedEventArgs e)
        {
            if (null != _tappedBlockedMessage)
                UnblockPhoneNumber();
        }

        /// <summary>
        /// Adds a phone number to blocked list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlockMenuItemTap(object sender, RoutedEventArgs e)
        {
            if (null != _tappedBlockedMessage)
            {
                // A number on the allow list is not blocked from here. After the user confirms,
                // the allow list page opens so the number can be removed there.
                if (AppData.InAllowlist(_tappedBlockedMessage.MobileNumber.Number))
                {
                    if (MessageBoxResult.OK == MessageBox.Show("Allowlist_Removed", "Allowlist_Removed", MessageBoxButton.OKCancel))
                        NavigationService.Navigate(new Uri(ViewPaths.AllowedListPagePath, UriKind.Relative));
                    return;
                }
                BlockPhoneNumber();
            }
        }

        /// <summary>
        /// Allows the tilt effect only on items of enabled blocked messages.
        /// </summary>
        /// <param name="sender"></param>
        private bool CanBeginTiltEffect(object sender)
        {
            ContentPresenter cp = (sender as ContentPresenter);
            if (null != cp)
            {
                BlockedMessage bm = (cp.DataContext as BlockedMessage);
                if (null != bm)
                {
                    return bm.IsEnabled;
                }
            }
            // Items that are not blocked-message containers still tilt. Only the rows of
            // private-number threads are kept from tilting.
            return true;
        }

        #region Application bar

        /// <summary>
        /// Add application bar buttons.
        /// </summary>
        private void BuildApplicationBar()
        {
            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.BlockedListPinToStart))
            {
                // PinButton stays null when this feature is off.
                PinButton = PinToStartButton;
                PinButton.Click += PinToStartClick;
                ApplicationBar.Buttons.Add(PinButton);
            }

            ApplicationBarMenuItem appBarMenuItem = new ApplicationBarMenuItem
            {
                Text = AppResources.AppBar_MenuItem_DeleteThread
            };
            appBarMenuItem.Click += DeleteAllClick;
            ApplicationBar.MenuItems.Add(appBarMenuItem);

            ApplicationBar.Mode = ApplicationBarMode.Default;
        }

        /// <summary>
        /// Update application bar.
        /// </summary>
        private void UpdateApplicationBar()
        {
            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.BlockedListPinToStart))
            {
                // The pin button is turned off once a tile for this page exists, so the page
                // cannot be pinned twice.
                PinButton.IsEnabled = !AppData.LiveTileExists(AppData.LiveTileUriSMS);
            }
            // Delete all button
            ApplicationBarMenuItem appbarDelete = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
            appbarDelete.IsEnabled = !(0 == ViewModel.BlockedThreads.Count);
        }

        /// <summary>
        /// Pins the blocked messages to the start screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PinToStartClick(object sender, EventArgs e)
        {
            // The tile is created showing the current new-message count, so it starts out in step
            // with the service.
            int newCount = AppData.RpcClient.GetNewBlockedMessageCount();
            AppData.CreateLiveTileSMS(newCount);
        }

        /// <summary>
        /// Deletes all the blocked messages.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteAllClick(object sender, EventArgs e)
        {
            DeleteAllThreads();
        }

        #endregion
    }
}
