/*
 * Drives a phone page that lists blocked numbers and lets the user unblock them, either several at
 * once by ticking them or one at a time through a row's context menu. The same page can also open
 * the phone book page to add more numbers. Arrival runs through OnNavigatedTo and the Loaded
 * event, which either start a phone book contacts search (ContactsSearchCompleted then takes over)
 * or go straight to showing or refreshing the list from the view model. Other pages hand over
 * changes through static fields on BlacklistViewModel; UpdateBlacklistView applies and resets them
 * on return, and a new visit clears them. Selection state is kept in two places held in step, each
 * item's IsSelected flag and the _selectedItems list, and UpdatePageLayout re-derives checkboxes
 * and app bar from them after each change. Leaving the page detaches the shared list control,
 * syncs blocked calls and SMS, and writes removals to file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ContextMenu = Microsoft.Phone.Controls.ContextMenu;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class BlacklistPage : BasePhoneApplicationPage
    {
        /// <summary>
        /// Number picked by a hold on a row's hyperlink outside selection mode; UnblockTap removes
        /// it, and Clear resets it when the page is left.
        /// </summary>
        private Models.BlacklistNumber _tappedBlacklistNumber;

        /// <summary>
        /// Items ticked in selection mode, mirroring each item's IsSelected flag; IsSelectAll
        /// compares its count with the list's, and the unblock button stays disabled while it is
        /// empty.
        /// </summary>
        private readonly IList<Models.BlacklistNumber> _selectedItems = new List<Models.BlacklistNumber>();

        public BlacklistPage()
        {
            InitializeComponent();
            BackKeyPress += BlacklistPageBackKeyPress;
            Loaded += BlacklistPageLoaded;
            // The app bar gets one button and one menu item here; UpdateApplicationBar and
            // UpdateDeleteButtonStatus later change them in place by index 0.
            BuildApplicationBar();
        }

        public ViewModels.BlacklistViewModel ViewModel
        {
            // Uses DataContext when it is set, otherwise a newly made BlacklistViewModel.
            get { return (DataContext ?? new ViewModels.BlacklistViewModel()) as ViewModels.BlacklistViewModel; }
        }

        /// <summary>
        /// Static, so one list control is shared by every instance of this page and reused across
        /// visits; it must be taken out of ContentPanel on leaving because an element can have only
        /// one parent.
        /// </summary>
        private static LongListSelector _longListSelector;

        private void AddLongListSelector()
        {
            if (null == _longListSelector)
            {
                _longListSelector = new LongListSelector();
            }

            
            // Template and source are reassigned on every insert, so the reused control binds to
            // the current view model's list rather than an earlier one.
            _longListSelector.ItemTemplate = Resources["BlackList"] as DataTemplate;
            _longListSelector.ItemsSource = ViewModel.BlacklistNumbers;


            // Grid.Row places it in row 2; index 0 only sets its order among the panel's children.
            ContentPanel.Children.Insert(0, _longListSelector);
            _longListSelector.SetValue(Grid.RowProperty, 2);
        }

        private void RemoveLongListSelector()
        {

            ContentPanel.Children.Remove(_longListSelector);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            AddLongListSelector();

            // A non-new navigation means the user may be returning from a page that changed the
            // blacklist; pending changes are applied now if contacts are loaded, otherwise after
            // the contacts search completes.
            if (_navigationMode != NavigationMode.New)
            {
                if (null == AppData.PhoneBookContacts)
                {
                    LoadContactsFromPhoneBook();
                }
                else
                {
                    UpdateBlacklistView();
                }
            }
            else
            {
                // Clean out removed blacklist numbers from other pages
                ViewModels.BlacklistViewModel.RemovedBlacklistPhoneNumbers = null;
                ViewModels.BlacklistViewModel.RemovedBlacklistPhoneNumber = null;
                ViewModels.BlacklistViewModel.AddedBlacklistPhoneNumber = null;
                ViewModels.BlacklistViewModel.AddedBlacklistPhoneNumbers = null;
                ViewModels.BlacklistViewModel.SaveAsContactPhoneNumber = null;
            }

            // The hold handler is static on ContextMenu, so it is set on each arrival and cleared
            // again in Clear when leaving.
            ContextMenu.OwnerHoldHandler = OnOwnerHold;

            // Count text and empty-state visibility come from AppData's stored amount, not from
            // the view model's list, which on a new visit is only filled later from the Loaded
            // handler.
            ViewModel.CountTips = ViewModel.CountTipText(AppData.GetBlacklistAmount().ToString());

            if (AppData.GetBlacklistAmount() == 0)
            {
                Blacklistwarning.Visibility = Visibility.Collapsed;
                BlackListaCount.Visibility = Visibility.Collapsed;
                _longListSelector.Visibility = Visibility.Collapsed;

                TextBlockBlacklistEmpty.Visibility = Visibility.Visible;
            }
            else
            {
                Blacklistwarning.Visibility = Visibility.Visible;
                BlackListaCount.Visibility = Visibility.Visible;
                _longListSelector.Visibility = Visibility.Visible;

                TextBlockBlacklistEmpty.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Detaching comes first so the shared list control is free for the next page instance
            // that inserts it; blocked call and SMS records are then synced and removals written
            // to file.
            RemoveLongListSelector();
            base.OnNavigatedFrom(e);
            SyncBlockedCallAndSMS();
            ViewModel.RemoveBlacklistFromFile();
            Clear();
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            HideContextMenu();
        }

        private void BlacklistPageBackKeyPress(object sender, CancelEventArgs e)
        {
            // In selection mode the back key only leaves selection mode; cancelling the event
            // keeps the user on the page. Ticked items are not cleared here; SelectButtonClick
            // clears them on the next entry.
            if (ViewModel.IsSelectionEnable)
            {
                ViewModel.IsSelectionEnable = false;
                UpdatePageLayout();
                e.Cancel = true;
            }
        }

        protected override void ContactsSearchCompleted(object sender, Microsoft.Phone.UserData.ContactsSearchEventArgs e)
        {
            base.ContactsSearchCompleted(sender, e);

            // Reached after LoadContactsFromPhoneBook: a returning visit applies pending handoff
            // changes, and a new visit loads and shows the list.
            if (_navigationMode != NavigationMode.New)
            {
                UpdateBlacklistView();
            }
            else
            {
                ShowBlacklistView();
            }
        }

        private void BlacklistPageLoaded(object sender, RoutedEventArgs e)
        {
            // Contacts are needed before the list is shown; when they are missing the search is
            // started and ContactsSearchCompleted continues the work.
            if (null == AppData.PhoneBookContacts)
            {
                LoadContactsFromPhoneBook();
            }
            else
            {
                ShowBlacklistView();
            }
        }

        private void BuildApplicationBar()
        {
            var selectButton = new ApplicationBarIconButton(SelectButtonUri)
                {
                    Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Select
                };
            selectButton.Click += SelectButtonClick;
            ApplicationBar.Buttons.Add(selectButton);

            var menuItem = new ApplicationBarMenuItem
                {
                    Text = "Allowlist_Removed"
                };
            // One handler serves both roles of this menu item, chosen by IsSelectionEnable in
            // SelectAllClick.
            menuItem.Click += SelectAllClick;
            ApplicationBar.MenuItems.Add(menuItem);
        }



        private void UpdatePageLayout()
        {
            // An empty list cannot stay in selection mode, so the mode is switched off before the
            // controls are refreshed.
            if (IsEmptyBlacklist())
            {
                ViewModel.IsSelectionEnable = false;
            }

            ShowOrHideCheckBox();
            // UpdateApplicationBar runs before UpdateDeleteButtonStatus because it recreates the
            // menu item when missing, and UpdateDeleteButtonStatus reads MenuItems[0] without
            // checking.
            UpdateApplicationBar();
            UpdateDeleteButtonStatus();
        }

        private void ShowOrHideCheckBox()
        {
            if (ViewModel.BlacklistNumbers != null)
                foreach (var number in ViewModel.BlacklistNumbers)
                {
                    // Each item carries its own checkbox visibility, so every row follows the
                    // current selection mode.
                    number.CheckboxVisibility = (ViewModel.IsSelectionEnable
                                                ? Visibility.Visible
                                                : Visibility.Collapsed);
                }
        }

        private void UpdateApplicationBar()
        {
            if (ApplicationBar == null)
            {
                return;
            }

            if (!ApplicationBar.IsVisible)
                ApplicationBar.IsVisible = true;

            // Button 0 is the select button from BuildApplicationBar; in selection mode the same
            // button becomes the unblock button.
            var selectButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;

            if (ViewModel.IsSelectionEnable)
            {
                selectButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_UnBlocked;
                selectButton.IconUri = UnblockButtonUri;
                // Unblock stays disabled until at least one item is ticked.
                selectButton.IsEnabled = !(_selectedItems.Count == 0);

                ApplicationBarMenuItem menuItem;

                // The menu item is recreated on entry when it is missing.
                if (ApplicationBar.MenuItems.Count == 0)
                {
                    menuItem = new ApplicationBarMenuItem
                        {
                            Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_MenuItem_SelectAll
                        };
                    menuItem.Click += SelectAllClick;
                    ApplicationBar.MenuItems.Add(menuItem);
                }
                else
                {
                    menuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                }

                menuItem.IsEnabled = !IsEmptyBlacklist();
            }
            else
            {
                selectButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Select;
                selectButton.IconUri = SelectButtonUri;
                selectButton.IsEnabled = !IsEmptyBlacklist();

                // Outside selection mode, the first menu item adds numbers from the phone book again.
                if (ApplicationBar.MenuItems.Count > 0)
                    (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).Text = "Allowlist_Removed";
            }
        }

        private void UpdateDeleteButtonStatus()
        {
            if (ViewModel.IsSelectionEnable)
            {
                var selectButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                selectButton.IsEnabled = !(_selectedItems.Count == 0);

                var menuItem = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                // The menu text toggles between select all and unselect all: with 4 items and 4
                // ticked it offers unselect all, and with 3 ticked it offers select all.
                if (IsSelectAll())
                {
                    menuItem.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_MenuItem_UnselectAll;
                }
                else
                {
                    menuItem.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_MenuItem_SelectAll;
                }
            }
        }

        private void SelectButtonClick(object sender, EventArgs e)
        {

            if (ViewModel.IsSelectionEnable == false)
            {
                ViewModel.IsSelectionEnable = true;

                // Entering selection mode starts with nothing ticked, dropping flags and list
                // entries left from an earlier session.
                ClearSelectStatus();
                UpdatePageLayout();
            }
            else
            {
                // In selection mode the same button unblocks every ticked item.
                RemoveBlacklistItems();
            }
        }

        private void SelectAllClick(object sender, EventArgs e)
        {
            if (ViewModel.IsSelectionEnable)
            {
                // Select all rebuilds _selectedItems from scratch so no item is added twice;
                // unselect all empties it, which also ends selection mode below.
                if (!IsSelectAll())
                {
                    _selectedItems.Clear();
                    foreach (Models.BlacklistNumber number in ViewModel.BlacklistNumbers)
                    {
                        number.IsSelected = true;
                        _selectedItems.Add(number);
                    }
                }
                else
                {
                    _selectedItems.Clear();
                    foreach (Models.BlacklistNumber number in ViewModel.BlacklistNumbers)
                    {
                        number.IsSelected = false;
                    }
                }

                if (_selectedItems.Count == 0)
                {
                    // Selection mode ends whenever nothing is ticked, for example right after
                    // unselect all.
                    ViewModel.IsSelectionEnable = false;
                }

                UpdatePageLayout();
            }
            else
            {
                // Outside selection mode the item opens the phone book page to add numbers, but
                // only while no context menu is open.
                if (_contextMenu == null)
                {
                    // At or above the limit the page shows a prompt and stays put; with the list
                    // holding exactly MaximumBlacklistItem entries, no navigation happens.
                    if (ViewModel.BlacklistNumbers.Count >= SpamFilterConstants.MaximumBlacklistItem)
                    {
                        ShowReachMaximumMessageBox();
                        return;
                    }

                    // The query string tells the phone book page it was opened for the blacklist,
                    // in the form PhoneBookPagePath?key=value built from SpamFilterConstants.
                    var uri = ViewPaths.PhoneBookPagePath + "?" + SpamFilterConstants.PhoneBookQueryStringKey + "=" + SpamFilterConstants.PhoneBookQueryStringBlackValue;
                    NavigationService.Navigate(new Uri(uri, UriKind.Relative));
                }
            }
        }

        private void ClearSelectStatus()
        {
            foreach (Nokia.SpamFilter.UI.Models.BlacklistNumber number in ViewModel.BlacklistNumbers)
            {
                number.IsSelected = false;
            }

            _selectedItems.Clear();
        }

        private void ShowBlacklistView()
        {
            // Data is loaded once per view model; later calls only refresh the layout.
            if (!ViewModel.IsDataLoaded)
            {
                ViewModel.LoadData();
            }

            UpdatePageLayout();
        }

        private void UpdateBlacklistView()
        {
            // Handoff fields are applied in a fixed order: contact update, single removal, batch
            // removal, single add, then batch add. Each is reset to null so a later return does
            // not apply it again.
            if (!string.IsNullOrEmpty(ViewModels.BlacklistViewModel.SaveAsContactPhoneNumber))
            {
                ViewModel.UpdateBlacklistNumber(ViewModels.BlacklistViewModel.SaveAsContactPhoneNumber);
                ViewModels.BlacklistViewModel.SaveAsContactPhoneNumber = null;
            }

            if (!string.IsNullOrEmpty(ViewModels.BlacklistViewModel.RemovedBlacklistPhoneNumber))
            {
                ViewModel.RemoveBlacklistNumber(ViewModels.BlacklistViewModel.RemovedBlacklistPhoneNumber);
                ViewModels.BlacklistViewModel.RemovedBlacklistPhoneNumber = null;
            }

            if (ViewModels.BlacklistViewModel.RemovedBlacklistPhoneNumbers != null)
            {
                ViewModel.RemoveBlacklistNumbers(ViewModels.BlacklistViewModel.RemovedBlacklistPhoneNumbers);
                ViewModels.BlacklistViewModel.RemovedBlacklistPhoneNumbers = null;
            }

            if (!string.IsNullOrEmpty(ViewModels.BlacklistViewModel.AddedBlacklistPhoneNumber))
            {
                ViewModel.AddBlacklistNumber(ViewModels.BlacklistViewModel.AddedBlacklistPhoneNumber);
                ViewModels.BlacklistViewModel.AddedBlacklistPhoneNumber = null;
            }


            if (ViewModels.BlacklistViewModel.AddedBlacklistPhoneNumbers != null)
            {
                foreach (string phoneNumber in ViewModels.BlacklistViewModel.AddedBlacklistPhoneNumbers)
                    ViewModel.AddBlacklistNumber(phoneNumber);
                ViewModels.BlacklistViewModel.AddedBlacklistPhoneNumbers = null;
            }

            UpdatePageLayout();
        }

        private bool IsSelectAll()
        {
            // Compares counts only, so an empty list with nothing ticked counts as all selected (0
            // == 0).
            return (_selectedItems.Count == ViewModel.BlacklistNumbers.Count);
        }

        private bool IsEmptyBlacklist()
        {
            // A list that is not loaded yet (null) counts as empty.
            return (ViewModel.BlacklistNumbers == null || ViewModel.BlacklistNumbers.Count == 0);
        }

        private void HideEmptyList()
        {
            // Same visibility rules as in OnNavigatedTo, but driven by the view model's list so
            // they reflect removals done on this page.
            if (IsEmptyBlacklist())
            {
                Blacklistwarning.Visibility = Visibility.Collapsed;
                BlackListaCount.Visibility = Visibility.Collapsed;
                _longListSelector.Visibility = Visibility.Collapsed;

                TextBlockBlacklistEmpty.Visibility = Visibility.Visible;
            }
            else
            {
                Blacklistwarning.Visibility = Visibility.Visible;
                BlackListaCount.Visibility = Visibility.Visible;
                _longListSelector.Visibility = Visibility.Visible;

                TextBlockBlacklistEmpty.Visibility = Visibility.Collapsed;

            }
        }

        private void Clear()
        {
            // Releases the static hold handler so it no longer points at this page instance.
            ContextMenu.OwnerHoldHandler = null;

            _tappedBlacklistNumber = null;
        }

        private void RemoveBlacklistItems()
        {
            // The ticked items are removed through the view model; the list is then cleared and
            // selection mode ends before the layout refresh.
            ViewModel.RemoveBlockNumbers(_selectedItems);

            _selectedItems.Clear();

            ViewModel.IsSelectionEnable = false;

            UpdatePageLayout();

            HideEmptyList();

            ViewModel.CountTips = ViewModel.CountTipText((ViewModel.BlacklistNumbers.Count - _selectedItems.Count).ToString());
            ShowToast(Nokia.SpamFilter.UI.Resources.Resources.Notification_Text_UnblockedFromBlockedList);
        }

        private void RemoveBlacklistItem()
        {
            if (_tappedBlacklistNumber != null)
            {
                // Removes only the number picked by a hold, unlike RemoveBlacklistItems, which
                // works on the ticked set.
                ViewModel.RemoveFromBlacklist(_tappedBlacklistNumber);

                try
                {
                    // If relayout throws after the removal, the source is detached and reattached
                    // so the control rebuilds its items from the current list.
                    _longListSelector.UpdateLayout();
                }
                catch (Exception)
                {
                    _longListSelector.ItemsSource = null;
                    _longListSelector.UpdateLayout();
                    _longListSelector.ItemsSource = ViewModel.BlacklistNumbers;
                }

                HideEmptyList();

                UpdateApplicationBar();

                // The count text uses the list's count after the removal.
                ViewModel.CountTips = ViewModel.CountTipText(ViewModel.BlacklistNumbers.Count.ToString());
                ShowToast(Nokia.SpamFilter.UI.Resources.Resources.Notification_Text_UnblockedFromBlockedList);
            }
        }

        private void ShowReachMaximumMessageBox()
        {
            Nokia.SpamFilter.UI.Views.UserControls.MessageBoxPrompt.Show(
                this,
                Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_BlackListAddedOneMoreThanMax,
                Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_BlackListAddedOneMoreThanMax,
                MessageBoxButton.OK, null, null);
        }

        private void OnOwnerHold(object sender, GestureEventArgs e)
        {
            // While selecting, the hold is marked handled so it goes no further and a row's
            // context menu does not take over the gesture.
            if (ViewModel.IsSelectionEnable)
            {
                e.Handled = true;
            }
        }

        private void ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // Storing the open menu lets SelectAllClick refuse to navigate while it is shown; hit
            // testing on the page stays off until it closes.
            _contextMenu = sender as ContextMenu;
            IsHitTestVisible = false;
        }

        private void ContextMenuClosed(object sender, RoutedEventArgs e)
        {
            _contextMenu = null;
            IsHitTestVisible = true;
        }

        private void UnblockTap(object sender, RoutedEventArgs e)
        {
            // Acts only when a hold has set the target first.
            if (_tappedBlacklistNumber != null)
            {
                RemoveBlacklistItem();
            }
        }

        private void HyperlinkButton_Hold(object sender, GestureEventArgs e)
        {
            // The hold only records which row's number the context menu will act on; in selection
            // mode nothing is recorded.
            if (!ViewModel.IsSelectionEnable)
            {
                var button = sender as HyperlinkButton;
                if (button != null)
                {
                    _tappedBlacklistNumber = button.DataContext as Models.BlacklistNumber;
                }
            }
        }

        private void BlacklistItemTextBlockTap(object sender, GestureEventArgs e)
        {
            var stackPanel = sender as StackPanel;
            if (stackPanel != null)
            {
                var blacklistNumber = stackPanel.DataContext as Models.BlacklistNumber;
                if (blacklistNumber != null)
                {
                    if (!ViewModel.IsSelectionEnable)
                    {
                        // Outside selection mode a tap opens the profile page only when
                        // AppData.IsChinaVariant returns true; otherwise it does nothing.
                        if (AppData.IsChinaVariant())
                        {
                            // The number is escaped for the query string, so "+123" is sent as
                            // "%2B123"; the from-where value is sent as the enum's integer.
                            NavigationService.Navigate(new Uri(string.Format("{0}?{1}={2}&{3}={4}", ViewPaths.ProfilePagePath, ProfilePage.ParamPhoneNumber, Uri.EscapeDataString(blacklistNumber.Number), SpamFilterConstants.FromWhereToProfileKey, (int)SpamFilterConstants.FromWhereToProfile.BlackList), UriKind.Relative));
                        }
                    }
                    else
                    {
                        // A row tap toggles the item itself and keeps _selectedItems in step:
                        // ticking adds the item and unticking removes it.
                        blacklistNumber.IsSelected = !blacklistNumber.IsSelected;

                        if (blacklistNumber.IsSelected)
                        {
                            _selectedItems.Add(blacklistNumber);
                        }
                        else
                        {
                            _selectedItems.Remove(blacklistNumber);
                        }

                        if (_selectedItems.Count == 0)
                        {
                            // Unticking the last item ends selection mode.
                            ViewModel.IsSelectionEnable = false;
                        }

                        UpdatePageLayout();
                    }
                }
            }
        }

        private void CheckBox_Tap(object sender, GestureEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                var blacklistNumber = checkBox.DataContext as Models.BlacklistNumber;

                if (blacklistNumber != null && ViewModel.IsSelectionEnable)
                {
                    // Unlike the row tap, IsSelected is read as it stands here rather than
                    // toggled, and the list is updated to match it.
                    if (blacklistNumber.IsSelected)
                    {
                        _selectedItems.Add(blacklistNumber);
                    }
                    else
                    {
                        _selectedItems.Remove(blacklistNumber);
                    }

                    if (_selectedItems.Count == 0)
                    {
                        ViewModel.IsSelectionEnable = false;
                    }

                    UpdatePageLayout();
                }
            }
        }
    }
}
