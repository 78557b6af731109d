/*
 * Runs the allow-list page: it shows the allowed numbers in a list, lets the user remove them one
 * at a time from a context menu or several at once in a selection mode, and filters them by search
 * text with the matched words drawn in the accent colour. Navigating to the page attaches one
 * shared LongListSelector, and navigating away detaches it. Returning from other pages applies
 * pending changes left in static fields of AllowedListViewModel. Almost every user action ends in
 * UpdatePageLayout, which recomputes checkboxes, application-bar buttons and empty-list messages
 * from the view model and the page's own selection list. Highlighting works only on rows that are
 * currently laid out, so it is re-run after scrolling, touch manipulation, orientation changes and
 * search edits.
 */
namespace Nokia.SpamFilter.UI.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using Microsoft.Phone.UserData;
    using Nokia.SpamFilter.UI.Models;
    using Nokia.SpamFilter.UI.Resources;
    using Nokia.SpamFilter.UI.ViewModels;
    using Nokia.SpamFilter.UI.Views.UserControls;
    using AppResources = Nokia.SpamFilter.UI.Resources.Resources;
    using GestureEventArgs = System.Windows.Input.GestureEventArgs;

    public partial class AllowedListPage : BasePhoneApplicationPage
    {
        /// <summary>
        /// Item whose row last received a Hold outside selection mode; the context-menu removal
        /// acts on it. It is set to null when the page is left.
        /// </summary>
        private AllowedListNumber _tappedAllowedlistNumber;
        /// <summary>
        /// Page-side mirror of the items whose IsSelected is true in selection mode. The delete
        /// button's enabled state and the select-all/unselect-all text are computed from its count.
        /// </summary>
        private IList<AllowedListNumber> _selectedItems = new List<AllowedListNumber>();
        /// <summary>
        /// True between ShowSearchStatus and HideSearchStatus. While it is set, the application bar
        /// stays hidden and the empty/no-results checks use SearchResults.
        /// </summary>
        private bool _isSearchStatus;
        /// <summary>
        /// True only while the search box has focus. TextChanged filters the list only when this is
        /// set or the text is empty, so assigning the placeholder on LostFocus does not start a
        /// search.
        /// </summary>
        private bool _canSearch;
        /// <summary>
        /// Set by TextChanged when the trimmed text equals the placeholder string, ignoring case,
        /// so GotFocus can tell a typed word from the placeholder.
        /// </summary>
        private bool _hasUserInputSearchText;
        /// <summary>
        /// Set when LostFocus writes the placeholder. That write raises TextChanged, which sets
        /// _hasUserInputSearchText, so GotFocus checks this flag first to still clear the
        /// placeholder.
        /// </summary>
        private bool _backKeyPress;
        /// <summary>
        /// Built once per page from the theme's PhoneAccentColor resource and used for every
        /// highlighted run.
        /// </summary>
        private SolidColorBrush _highlightBrush = new SolidColorBrush((Color)Application.Current.Resources["PhoneAccentColor"]);
        /// <summary>
        /// Read from the navigation query string. When it equals SpamFilterConstants.ExitAppValue,
        /// the back key ends the application instead of going back.
        /// </summary>
        private string ExitAppValue;
        /// <summary>
        /// Scratch list filled by FindDisplayNameTextBlock and emptied at the end of each
        /// MakeKeywordsHighlight pass, so TextBlocks are not processed twice.
        /// </summary>
        private List<DependencyObject> _textBlockList = new List<DependencyObject>();
        /// <summary>
        /// Static, so the same selector object is reused by every instance of this page. It must be
        /// removed from one page's ContentPanel before another instance inserts it.
        /// </summary>
        private static LongListSelector _longListSelector;
        /// <summary>
        /// True while the search box shows the placeholder. HighlightKeywords then highlights
        /// nothing instead of matching the placeholder text.
        /// </summary>
        private bool _isPlaceHolder;

        public AllowedListViewModel ViewModel
        {
            // When DataContext is null, each call returns a new, unconnected view model, so
            // changes made through it are lost. A non-null DataContext of another type yields
            // null.
            get { return (DataContext ?? new AllowedListViewModel()) as AllowedListViewModel; }
        }

        public AllowedListPage()
        {
            InitializeComponent();

            // Events registration
            TextBoxSearch.GotFocus += TextBoxSearchGotFocus;
            // Search state is driven by focus: GotFocus clears the placeholder and enables
            // searching, and LostFocus restores the placeholder when the box is blank.
            TextBoxSearch.LostFocus += TextBoxSearchLostFocus;
            // First-time data loading happens in Loaded for new navigations. OnNavigatedTo handles
            // returns to the page.
            Loaded += AllowedlistPageLoaded;

            // Build ApplicationBar
            BuildApplicationBar();
        }

        /// <summary>
        /// Called on every navigation to the page. It reuses the static selector, rebinds it to
        /// this page's template and view model, and places it first in ContentPanel on grid row 2.
        /// </summary>
        private void AddLongListSelector()
        {
            if (_longListSelector == null)
            {
                _longListSelector = new LongListSelector();
            }

            _longListSelector.ItemTemplate = Resources["AllowList"] as DataTemplate;
            _longListSelector.ItemsSource = ViewModel.AllowedlistNumbers;
            ContentPanel.Children.Insert(0, _longListSelector);
            _longListSelector.SetValue(Grid.RowProperty, 2);
            // Handlers are removed again in RemoveLongListSelector. Otherwise a reused selector
            // would keep calling into pages that are no longer shown.
            _longListSelector.ManipulationStateChanged += ListBoxAllowedlist_ManipulationStateChanged;
            _longListSelector.MouseMove += ListBoxAllowedlist_MouseMove;
        }

        /// <summary>
        /// Counterpart of AddLongListSelector. Detaching the shared control from this page's panel
        /// lets the next page instance insert it without it still having a parent.
        /// </summary>
        private void RemoveLongListSelector()
        {
            ContentPanel.Children.Remove(_longListSelector);
            _longListSelector.ManipulationStateChanged -= ListBoxAllowedlist_ManipulationStateChanged;
            _longListSelector.MouseMove -= ListBoxAllowedlist_MouseMove;
        }

        /// <summary>
        /// The selector is attached before any update, because UpdateAllowlistView, HideEmptyList
        /// and MakeKeywordsHighlight all use _longListSelector.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Add the LongListSelector system control
            AddLongListSelector();

            // On a return to the page (not New), pending edits from other pages are applied, after
            // first loading the phone book if it has not been loaded yet. New navigations are left
            // to the Loaded handler.
            if (_navigationMode != NavigationMode.New)
            {
                if (AppData.PhoneBookContacts == null)
                {
                    LoadContactsFromPhoneBook();
                }
                else
                {
                    UpdateAllowlistView();
                }
            }
            // The search box starts hidden unless the page is still in search mode, for example
            // when returning from a page opened during a search.
            if (!_isSearchStatus)
            {
                TextBoxSearch.Visibility = Visibility.Collapsed;
            }
            MakeKeywordsHighlight();
            // Installs the hook that suppresses context menus while selection mode is on. Clear()
            // removes it when the page is left.
            ContextMenu.OwnerHoldHandler = OnOwnerHold;

            if (NavigationContext.QueryString.ContainsKey(SpamFilterConstants.ExitAppKey))
            {
                this.ExitAppValue = NavigationContext.QueryString[SpamFilterConstants.ExitAppKey];
            }

            // Refreshes the count text from AppData's stored allow-list amount rather than from
            // the in-memory collection.
            ViewModel.CountTips = ViewModel.CountTipText(AppData.GetAllowlistAmount().ToString());

            HideEmptyList();
        }

        /// <summary>
        /// The selector is detached first so the shared instance is free for the next page. Then
        /// the view model's RemoveAllowedlistFromFile runs and page-level references are dropped.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            //clean up this listselector
            RemoveLongListSelector();

            base.OnNavigatedFrom(e);
            ViewModel.RemoveAllowedlistFromFile();

            Clear();
        }

        /// <summary>
        /// Turns off the allow list in the schedule settings when the list has no entries. It runs
        /// on the back key, which is the way out of the page.
        /// </summary>
        private void CheckAllowIsEmpty()
        {
            if (ViewModel.AllowedlistNumbers.Count == 0)
            {
                SettingsViewModel settingsViewModel = (Application.Current.Resources["Locator"] as ViewModelLocator).SettingsViewModel;
                settingsViewModel.AppSettings.ScheduleSection.EnableAllowList = false;
            }
        }

        /// <summary>
        /// A rotation changes which rows are visible and their size, so highlights are redrawn and
        /// any open context menu is hidden.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
            MakeKeywordsHighlight();
            HideContextMenu();
        }

        /// <summary>
        /// Back is consumed in order: first it leaves search mode, then selection mode. Only when
        /// neither is active does it leave the page. For the exit-app case it stores the list and
        /// checks for emptiness before calling Terminate.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            if (TextBoxSearch.Visibility == Visibility.Visible)
            {
                HideSearchStatus();
                UpdatePageLayout();
                e.Cancel = true;
            }
            else if (ViewModel.IsSelectionEnable)
            {
                ViewModel.IsSelectionEnable = false;
                UpdatePageLayout();
                e.Cancel = true;
            }
            else if (ExitAppValue == SpamFilterConstants.ExitAppValue)
            {
                ViewModel.RemoveAllowedlistFromFile();
                CheckAllowIsEmpty();
                Application.Current.Terminate();
                NavigationContext.QueryString.Clear();
            }
            else
            {
                CheckAllowIsEmpty();
            }
        }

        /// <summary>
        /// Runs once the phone-book load started by LoadContactsFromPhoneBook finishes. A return
        /// applies pending changes, while a new visit builds the list for the first time.
        /// </summary>
        protected override void ContactsSearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            base.ContactsSearchCompleted(sender, e);

            if (_navigationMode != NavigationMode.New)
            {
                UpdateAllowlistView();
            }
            else
            {
                ShowAllowlistView();
            }
        }

        /// <summary>
        /// Fires for new visits and returns alike. ShowAllowlistView loads data only if the view
        /// model has not loaded yet.
        /// </summary>
        private void AllowedlistPageLoaded(object sender, RoutedEventArgs e)
        {
            if (AppData.PhoneBookContacts == null)
            {
                LoadContactsFromPhoneBook();
            }
            else
            {
                ShowAllowlistView();
            }
            MakeKeywordsHighlight();
        }

        /// <summary>
        /// Creates the normal-mode layout: Add at index 0, Select at 1, Search at 2.
        /// UpdateApplicationBar relies on these positions.
        /// </summary>
        private void BuildApplicationBar()
        {
            ApplicationBarIconButton addButton = this.AddButton;
            addButton.Click += AddButtonClick;
            ApplicationBar.Buttons.Add(addButton);

            ApplicationBarIconButton selectButton = new ApplicationBarIconButton(SelectButtonUri);
            selectButton.Text = AppResources.AppBar_Button_Select;
            selectButton.Click += SelectButtonClick;
            ApplicationBar.Buttons.Add(selectButton);

            ApplicationBarIconButton searchButton = this.SearchButton;
            searchButton.Click += SearchButtonClick;
            ApplicationBar.Buttons.Add(searchButton);
        }

        /// <summary>
        /// Order matters: selection mode is turned off first when the list is empty.
        /// UpdateApplicationBar then creates the menu item that UpdateDeleteButtonStatus reads as
        /// MenuItems[0].
        /// </summary>
        private void UpdatePageLayout()
        {
            // Dynamically change status to disable multiple selection in empty Allowlist
            if (IsEmptyAllowlist())
            {
                ViewModel.IsSelectionEnable = false;
            }
            ShowOrHideCheckBox();
            UpdateApplicationBar();
            HideEmptyList();
            UpdateDeleteButtonStatus();
        }

        /// <summary>
        /// Show or hide checkbox when be selection.
        /// </summary>
        private void ShowOrHideCheckBox()
        {
            // Each item carries its own CheckboxVisibility, so entering or leaving selection mode
            // has to visit every item.
            if (!IsEmptyAllowlist())
                foreach (AllowedListNumber number in ViewModel.AllowedlistNumbers)
                {
                    number.CheckboxVisibility = ViewModel.IsSelectionEnable ? Visibility.Visible : Visibility.Collapsed;
                }
        }

        /// <summary>
        /// Dynamically set the status of IconButton and MenuItem. 
        /// </summary>
        private void UpdateApplicationBar()
        {
            // Switches the bar between its normal three-button layout and a one-button selection
            // layout. Button positions are used as identities.
            if (ApplicationBar == null)
            {
                return;
            }

            // Search mode hides the bar and skips all button changes.
            if (_isSearchStatus)
            {
                ApplicationBar.IsVisible = false;
                return;
            }

            if (!ApplicationBar.IsVisible)
            {
                ApplicationBar.IsVisible = true;
            }

            // Selection mode keeps only the middle Select button and relabels it as delete.
            // SelectButtonClick checks IsSelectionEnable to decide which action that same button
            // performs.
            if (ViewModel.IsSelectionEnable)
            {
                // Set 'Remove' IconButton
                if (ApplicationBar.Buttons.Count == 3)
                {
                    // After removing index 0 (Add), the former index 2 (Search) sits at index 1.
                    // So these two calls remove Add and Search, and Select is left at index 0.
                    ApplicationBar.Buttons.RemoveAt(0);
                    ApplicationBar.Buttons.RemoveAt(1);
                }

                ApplicationBarIconButton deleteButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                deleteButton.Text = "Allowlist_Removed";
                deleteButton.IconUri = DeleteButtonUri;
                deleteButton.IsEnabled = (_selectedItems.Count == 0) ? false : true;

                // Set 'Select all' or 'Deselect all' text
                if (ApplicationBar.MenuItems.Count == 0)
                {
                    ApplicationBarMenuItem menuItem = new ApplicationBarMenuItem()
                    {
                        Text = AppResources.AppBar_MenuItem_SelectAll
                    };
                    menuItem.Click += SelectAllClick;
                    menuItem.IsEnabled = IsEmptyAllowlist() ? false : true;
                    ApplicationBar.MenuItems.Add(menuItem);
                }
            }
            else
            {
                // Set 'Add' IconButton
                if (ApplicationBar.Buttons.Count == 1)
                {
                    ApplicationBarIconButton addButton = AddButton;
                    addButton.Click += AddButtonClick;
                    ApplicationBar.Buttons.Insert(0, addButton);
                    ApplicationBarIconButton searchButton = this.SearchButton;
                    searchButton.Click += SearchButtonClick;
                    ApplicationBar.Buttons.Add(searchButton);
                }
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
                (ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = IsEmptyAllowlist() ? false : true;

                // Set 'Multiple selection' IconButton when Allowlist is not empty
                ApplicationBarIconButton selectButton = ApplicationBar.Buttons[1] as ApplicationBarIconButton;
                selectButton.Text = AppResources.AppBar_Button_Select;
                selectButton.IconUri = SelectButtonUri;
                selectButton.IsEnabled = IsEmptyAllowlist() ? false : true;

                // Remove select all or deselect all
                if (ApplicationBar.MenuItems.Count == 1)
                {
                    ApplicationBar.MenuItems.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Dynamically change the status of Remove IconButton according to the count of selected items.
        /// </summary>
        private void UpdateDeleteButtonStatus()
        {
            // Only meaningful in selection mode, where button 0 is the delete button and
            // MenuItems[0] the select-all item, both prepared by UpdateApplicationBar.
            if (ViewModel.IsSelectionEnable)
            {
                ApplicationBarIconButton deleteButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                deleteButton.IsEnabled = (_selectedItems.Count == 0) ? false : true;

                ApplicationBarMenuItem selectAllOrUnselectAll = ApplicationBar.MenuItems[0] as ApplicationBarMenuItem;
                // IsSelectAll compares counts only. For example, 3 of 3 selected shows the
                // unselect text, and 2 of 3 shows the select text.
                if (IsSelectAll())
                {
                    selectAllOrUnselectAll.Text = AppResources.AppBar_MenuItem_UnselectAll;
                }
                else
                {
                    selectAllOrUnselectAll.Text = AppResources.AppBar_MenuItem_SelectAll;
                }
            }
        }

        /// <summary>
        /// Event handler of the ApplicationBar Add icon button Click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void AddButtonClick(object sender, EventArgs e)
        {
            // Ignored while a context menu is open. ContextMenuOpened and ContextMenuClosed keep
            // _contextMenu in step.
            if (_contextMenu == null)
            {
                // The limit check uses >=, so once the list holds MaximumAllowedlistItem entries,
                // the add page is not opened.
                if (ViewModel.AllowedlistNumbers.Count >= SpamFilterConstants.MaximumAllowedlistItem)
                {
                    ShowReachMaximumMessageBox();
                }
                else
                {
                    // The query key and value tell the phone book page it was opened to add to the
                    // allow list. The numbers chosen there come back through
                    // AddedAllowedlistPhoneNumbers.
                    string uri = ViewPaths.PhoneBookPagePath + "?" + SpamFilterConstants.PhoneBookQueryStringKey + "=" + SpamFilterConstants.PhoneBookQueryStringAllowValue;
                    NavigationService.Navigate(new Uri(uri, UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Event handler of the ApplicationBar Select icon button Click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void SelectButtonClick(object sender, EventArgs e)
        {
            // The same button acts as Select in normal mode and as delete in selection mode,
            // because UpdateApplicationBar relabels it.
            if (!ViewModel.IsSelectionEnable)
            {
                ViewModel.IsSelectionEnable = true;
                // Old selections are cleared on entry so a new selection session starts empty.
                ClearSelectStatus();
                UpdatePageLayout();
            }
            else
            {
                RemoveAllowlistItems();
            }
        }

        /// <summary>
        /// Event handler of the ApplicationBar Search icon button Click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void SearchButtonClick(object sender, EventArgs e)
        {
            // Search cannot start while a context menu is open.
            if (_contextMenu == null)
            {
                ShowSearchStatus();
            }
        }

        /// <summary>
        /// Event handlers of the ApplicationBar Select all or Deselect all menu item Click event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void SelectAllClick(object sender, EventArgs e)
        {
            // All are selected when counts match. Otherwise the list is cleared and refilled, so
            // no item is added twice. For example, with 1 of 3 selected, all 3 become selected.
            if (!IsSelectAll())
            {
                _selectedItems.Clear();
                foreach (AllowedListNumber item in ViewModel.AllowedlistNumbers)
                {
                    item.IsSelected = true;
                    _selectedItems.Add(item);
                }
            }
            else
            {
                _selectedItems.Clear();
                foreach (AllowedListNumber item in ViewModel.AllowedlistNumbers)
                {
                    item.IsSelected = false;
                }
            }

            // Deselecting everything also leaves selection mode, the same rule as for single taps.
            if (_selectedItems.Count == 0)
            {
                ViewModel.IsSelectionEnable = false;
            }
            UpdatePageLayout();
        }

        /// <summary>
        /// Show contact list view.  
        /// </summary>
        private void ShowAllowlistView()
        {
            // Data is loaded only once per view model. Later calls just refresh the layout.
            if (!ViewModel.IsDataLoaded)
            {
                ViewModel.LoadData();
            }

            UpdatePageLayout();
        }

        /// <summary>
        /// Update contact list view when returned from contact edit task.
        /// </summary>
        private void UpdateAllowlistView()
        {
            // Update ui page with changed
            if (!String.IsNullOrEmpty(AllowedListViewModel.SaveAsContactPhoneNumber))
            {
                // The search results are refreshed after each kind of change so an open search
                // reflects the edited list.
                ViewModel.UpdateAllowedlistNumber(AllowedListViewModel.SaveAsContactPhoneNumber);
                AllowedListViewModel.SaveAsContactPhoneNumber = null;
                UpdateSearchResults();
            }

            // Cancel contact saving in contact edit page
            if (!String.IsNullOrEmpty(AllowedListViewModel.RemovedAllowedlistPhoneNumber))
            {
                ViewModel.RemoveAllowedlistNumber(AllowedListViewModel.RemovedAllowedlistPhoneNumber);
                AllowedListViewModel.RemovedAllowedlistPhoneNumber = null;
                UpdateSearchResults();
            }

            // Update ui page with newly into allowed list item
            if (AllowedListViewModel.AddedAllowedlistPhoneNumbers != null)
            {
                // Every number chosen on the phone book page is added, then the collection is
                // nulled.
                foreach (string phoneNumber in AllowedListViewModel.AddedAllowedlistPhoneNumbers)
                {
                    ViewModel.AddAllowedlistNumber(phoneNumber);
                }
                AllowedListViewModel.AddedAllowedlistPhoneNumbers = null;
                UpdateSearchResults();
            }

            UpdatePageLayout();
        }

        /// <summary>
        /// The selector's layout is refreshed before the view model recomputes its search results.
        /// </summary>
        private void UpdateSearchResults()
        {
            _longListSelector.UpdateLayout();
            ViewModel.UpdateSearchResults();
        }

        /// <summary>
        /// Check whether all items are selected.
        /// </summary>
        /// <returns>bool - flag to indicate whether all items are selected</returns>
        private bool IsSelectAll()
        {
            // With an empty list and no selection this is true (0 == 0).
            return (_selectedItems.Count == ViewModel.AllowedlistNumbers.Count);
        }

        private bool IsEmptyAllowlist()
        {
            // A null collection counts as empty, so callers need no separate null check.
            return ViewModel.AllowedlistNumbers == null || ViewModel.AllowedlistNumbers.Count == 0;
        }

        /// <summary>
        /// In search mode the choice is between the list and the no-results text. Otherwise it is
        /// between the list with its count panel and the empty-list message.
        /// </summary>
        private void HideEmptyList()
        {
            if (_isSearchStatus)
            {
                if (ViewModel.SearchResults.Count == 0)
                {
                    _longListSelector.Visibility = Visibility.Collapsed;
                    TextBlockSearchResult.Visibility = Visibility.Visible;
                }
                else
                {
                    _longListSelector.Visibility = Visibility.Visible;
                    TextBlockSearchResult.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (IsEmptyAllowlist())
                {
                    _longListSelector.Visibility = Visibility.Collapsed;
                    TextBlockAllowedlistEmpty.Visibility = Visibility.Visible;
                    CountPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _longListSelector.Visibility = Visibility.Visible;
                    TextBlockAllowedlistEmpty.Visibility = Visibility.Collapsed;
                    CountPanel.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Clear the context menu hold handler and the tapped allowed list number.
        /// </summary>
        private void Clear()
        {
            // Drops the hold hook and the last held item so they are not used after the page is
            // left.
            ContextMenu.OwnerHoldHandler = null;
            this._tappedAllowedlistNumber = null;
        }

        /// <summary>
        /// Remove multiple allowed list items from allowed list.
        /// </summary>
        private void RemoveAllowlistItems()
        {
            // Removes everything in _selectedItems through the view model, then clears the page's
            // selection and leaves selection mode before the layout is rebuilt.
            ViewModel.RemoveAllowedListNumbers(_selectedItems);
            _selectedItems.Clear();
            ViewModel.IsSelectionEnable = false;
            UpdatePageLayout();

            ViewModel.CountTips = ViewModel.CountTipText((ViewModel.AllowedlistNumbers.Count - _selectedItems.Count).ToString());

            ShowToast("Allowlist_Removed");
        }

        /// <summary>
        /// Remove single allowed list item from allowed list.
        /// </summary>
        private void RemoveAllowlistItem()
        {
            // Acts only when a Hold has recorded a target row.
            if (_tappedAllowedlistNumber != null)
            {
                ViewModel.RemoveFromAllowedlist(_tappedAllowedlistNumber);
                try
                {
                    // If laying out after the removal throws, the selector is unbound, laid out
                    // empty and rebound to the collection, which makes it rebuild all its rows.
                    _longListSelector.UpdateLayout();
                }
                catch (Exception)
                {
                    _longListSelector.ItemsSource = null;
                    _longListSelector.UpdateLayout();
                    _longListSelector.ItemsSource = ViewModel.AllowedlistNumbers;
                }
                UpdatePageLayout();

                // Count text is taken from the collection after the removal. For example, 5
                // entries before give a tip built from "4".
                ViewModel.CountTips = ViewModel.CountTipText(ViewModel.AllowedlistNumbers.Count.ToString());

                ShowToast("Allowlist_Removed");
            }
        }

        private void ShowReachMaximumMessageBox()
        {
            MessageBoxPrompt.Show(this, "Allowlist_Removed", "Allowlist_Removed",
                MessageBoxButton.OK, null, null);
        }

        /// <summary>
        /// Highlighting only reaches rows that exist and lie inside the selector's bounds. The
        /// layout is updated first so newly realized rows are included.
        /// </summary>
        private void MakeKeywordsHighlight()
        {
            _longListSelector.UpdateLayout();
            FindDisplayNameTextBlock();

            foreach (DependencyObject item in _textBlockList)
            {
                HighlightKeywords(item as TextBlock);
            }

            _textBlockList.Clear();
        }

        /// <summary>
        /// Rebuilds the TextBlock's content as runs: plain runs in its own foreground and matched
        /// ranges in the accent brush. It relies on the pairs being sorted and not overlapping.
        /// </summary>
        private void HighlightKeywords(TextBlock tb)
        {
            // The text is read before Inlines are cleared, since clearing them empties the block's
            // text.
            string displayName = tb.Text;

            tb.Inlines.Clear();
            string searchText = "";
            // While the placeholder shows, the search text stays empty, no pairs are found, and
            // the name is redrawn as a single plain run.
            if (!_isPlaceHolder)
            {
                searchText = TextBoxSearch.Text;
            }

            List<IndexPair> pairList = CreateIndexPairList(searchText, displayName);

            int beginIdx = 0;
            Run run = null;
            for (int i = 0; i < pairList.Count; i++)
            {
                // Text between the previous match end and this match start. It is empty when two
                // matches touch, for example (5,7) then (7,9).
                string stringText = displayName.Substring(
                    beginIdx, pairList[i].StartIndex - beginIdx);
                run = new Run()
                {
                    Text = stringText,
                    Foreground = tb.Foreground
                };
                tb.Inlines.Add(run);

                stringText = displayName.Substring(pairList[i].StartIndex,
                    pairList[i].EndIndex - pairList[i].StartIndex);
                run = new Run()
                {
                    Text = stringText,
                    Foreground = _highlightBrush
                };
                tb.Inlines.Add(run);
                beginIdx = pairList[i].EndIndex;
            }

            // Adds any tail after the last match. For an empty name nothing is added.
            if (beginIdx < displayName.Length)
            {
                run = new Run()
                {
                    Text = displayName.Substring(beginIdx),
                    Foreground = tb.Foreground
                };
                tb.Inlines.Add(run);
            }
        }

        /// <summary>
        /// Splits only on spaces and drops empty pieces, so "jo  sm" gives ["jo", "sm"].
        /// </summary>
        private string[] SplitKeywords(string inputText)
        {
            return inputText.Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Finds every case-insensitive occurrence of each space-separated keyword in inputText as
        /// half-open ranges [StartIndex, EndIndex). It then sorts them and merges overlaps, so the
        /// result can be painted left to right.
        /// </summary>
        private List<IndexPair> CreateIndexPairList(string keywordText, string inputText)
        {
            string[] keywords = SplitKeywords(keywordText);
            List<IndexPair> pairList = new List<IndexPair>();

            foreach (string item in keywords)
            {
                // The search repeatedly cuts off the part already scanned. indexCount holds the
                // cut offset, which maps positions back into the full string.
                string subString = inputText;
                int currentIndex = -1;
                int indexCount = 0;
                // For example, "an" in "Ann Banana" gives (0,2), (5,7) and (7,9). After each hit
                // the remainder starts at the hit's end.
                while ((currentIndex = subString.IndexOf(item.Trim(), StringComparison.OrdinalIgnoreCase)) != -1)
                {
                    IndexPair indexPair = new IndexPair()
                    {
                        StartIndex = currentIndex + indexCount,
                        EndIndex = currentIndex + indexCount + item.Trim().Length
                    };
                    pairList.Add(indexPair);
                    subString = subString.Substring(indexPair.EndIndex - indexCount);
                    indexCount = indexPair.EndIndex;
                }
            }

            // Sorting by start lets one pass merge neighbours. After each removal, i is stepped
            // back so the new neighbour is compared again.
            pairList = pairList.OrderBy(pair => pair.StartIndex).ToList();
            for (int i = 0; i + 1 < pairList.Count; i++)
            {
                // The next range lies inside the current one, so it is dropped. For example,
                // keywords "abc b" on "abc" give (0,3) and (1,2), leaving (0,3).
                if (pairList[i].EndIndex >= pairList[i + 1].EndIndex)
                {
                    pairList.RemoveAt(i + 1);
                    i--;
                }
                else if (pairList[i].EndIndex < pairList[i + 1].EndIndex &&
                    pairList[i].EndIndex > pairList[i + 1].StartIndex)
                {
                    IndexPair indexPair = new IndexPair()
                    {
                        StartIndex = pairList[i].StartIndex,
                        EndIndex = pairList[i + 1].EndIndex
                    };
                    pairList.RemoveAt(i);
                    pairList.RemoveAt(i);
                    pairList.Insert(i, indexPair);
                    i--;
                }
            }

            return pairList;
        }

        /// <summary>
        /// Half-open character range in a display name: StartIndex is included and EndIndex is
        /// excluded.
        /// </summary>
        public class IndexPair
        {
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }
        }

        /// <summary>
        /// Clear the select status for allowed list.
        /// </summary>
        private void ClearSelectStatus()
        {
            // Resets both the items' IsSelected flags and the page's selection list so they agree.
            foreach (AllowedListNumber item in ViewModel.AllowedlistNumbers)
            {
                item.IsSelected = false;
            }
            _selectedItems.Clear();
        }

        /// <summary>
        /// The placeholder is removed on focus when LostFocus put it there, or when the user did
        /// not type that exact text. Text typed by the user that happens to equal the placeholder
        /// is kept.
        /// </summary>
        private void TextBoxSearchGotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBoxSearch.Text.Equals("Allowlist_Removed"))
            {
                if (_backKeyPress)
                {
                    _backKeyPress = false;
                    TextBoxSearch.Text = string.Empty;
                }
                else if (!_hasUserInputSearchText)
                {
                    TextBoxSearch.Text = string.Empty;
                }
            }

            // Focus enables live searching and switches the box from the grey placeholder look to
            // normal text.
            _canSearch = true;
            _isPlaceHolder = false;
            TextBoxSearch.Opacity = 1;
            TextBoxSearch.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// A blank box gets the grey placeholder again. _backKeyPress is set so the next GotFocus
        /// clears it even though TextChanged has marked it as typed.
        /// </summary>
        private void TextBoxSearchLostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TextBoxSearch.Text))
            {
                _backKeyPress = true;
                TextBoxSearch.Text = "Allowlist_Removed";
                TextBoxSearch.Foreground = new SolidColorBrush(Colors.Gray);
                _isPlaceHolder = true;
            }

            // Without focus, text changes no longer trigger a search.
            _canSearch = false;
            TextBoxSearch.Opacity = 0.9;
        }

        /// <summary>
        /// Entering search mode hides the title, bar, warning and count, and rebinds the shared
        /// selector from the full list to SearchResults.
        /// </summary>
        private void ShowSearchStatus()
        {
            TextBoxSearch.Visibility = Visibility.Visible;
            TextBoxSearch.Focus();
            ApplicationBar.IsVisible = false;
            ApplicationTitle.Visibility = Visibility.Collapsed;
            _isSearchStatus = true;

            Allowlistwarning.Visibility = Visibility.Collapsed;
            CountPanel.Visibility = Visibility.Collapsed;

            ViewModel.BindSearchResultsWithCollection();
            _longListSelector.ItemsSource = ViewModel.SearchResults;
        }

        /// <summary>
        /// Reverses ShowSearchStatus: the text is cleared, the hidden elements are shown again, and
        /// the selector is bound back to AllowedlistNumbers.
        /// </summary>
        private void HideSearchStatus()
        {
            MakeKeywordsHighlight();
            TextBoxSearch.Text = string.Empty;
            TextBoxSearch.Visibility = Visibility.Collapsed;
            ApplicationTitle.Visibility = Visibility.Visible;
            ApplicationBar.IsVisible = true;
            _isSearchStatus = false;

            Allowlistwarning.Visibility = Visibility.Visible;
            CountPanel.Visibility = Visibility.Visible;
            TextBlockSearchResult.Visibility = Visibility.Collapsed;

            ViewModel.UnbindSearchResultsWithCollection();
            _longListSelector.ItemsSource = ViewModel.AllowedlistNumbers;
        }

        /// <summary>
        /// Trimmed text is compared with the placeholder to record whether the user typed it.
        /// </summary>
        private void TextBoxSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            string searchText = TextBoxSearch.Text.Trim();
            // If searchbox area user type text is equal to 'Allowlist_Removed'
            if (searchText.Equals("Allowlist_Removed", StringComparison.OrdinalIgnoreCase))
            {
                _hasUserInputSearchText = true;
            }
            else
            {
                _hasUserInputSearchText = false;
            }

            // Filters while the box has focus. Empty text is always passed through so the filter
            // is removed and highlights are cleared.
            if (_canSearch || string.IsNullOrEmpty(searchText))
            {
                ShowSearchResults(searchText);
                if (string.IsNullOrEmpty(searchText))
                {
                    MakeKeywordsHighlight();
                }
            }
        }

        /// <summary>
        /// Find TextBlock with Tipped Highlight every time after changing events like PullDown, ScrollChanged.
        /// </summary> 
        private void FindDisplayNameTextBlock()
        {
            // Hit-tests the whole selector area, so only TextBlocks currently shown on screen are
            // collected, and only those whose Tag contains "Highlight".
            Rect rect = new Rect(0, 0, _longListSelector.ActualWidth, _longListSelector.ActualHeight);
            IEnumerable<UIElement> hitElements = VisualTreeHelper.FindElementsInHostCoordinates(rect, _longListSelector);
            foreach (var element in hitElements)
            {
                if ((element is TextBlock) && ((element as TextBlock).Tag != null) && ((element as TextBlock).Tag.ToString().Contains("Highlight")))
                {
                    _textBlockList.Add(element);
                }
            }
        }

        /// <summary>
        /// Bind search results with current search words on TextChanged event
        /// </summary>
        /// <param name="wordsToSearch"></param>
        private void ShowSearchResults(string wordsToSearch)
        {
            // The filter matches the whole trimmed text as one substring, ignoring case.
            // Highlighting splits it at spaces, so "jo sm" filters for "jo sm" but highlights "jo"
            // and "sm" separately.
            if (!string.IsNullOrEmpty(wordsToSearch))
            {
                // Bind to search results after textbox text change
                ViewModel.AllowedlistNumbersViewSource.View.Filter = o => ((AllowedListNumber)o).DisplayName.ToLower().Contains(wordsToSearch.ToLower());

                // When the filtered view is empty, the no-results text replaces the list.
                // Otherwise the newly shown rows are highlighted.
                if (ViewModel.AllowedlistNumbersViewSource.View.IsEmpty)
                {
                    _longListSelector.Visibility = Visibility.Collapsed;
                    TextBlockSearchResult.Visibility = Visibility.Visible;
                }
                else
                {
                    _longListSelector.Visibility = Visibility.Visible;
                    TextBlockSearchResult.Visibility = Visibility.Collapsed;
                    MakeKeywordsHighlight();
                }
            }
            else
            {
                // Empty search text removes the filter and falls back to the normal empty-list
                // check.
                ViewModel.AllowedlistNumbersViewSource.View.Filter = null;
                _longListSelector.Visibility = Visibility.Visible;
                HideEmptyList();
            }
        }

        /// <summary>
        /// To prevent the context menu display when the list is in multiselect state
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnOwnerHold(object sender, GestureEventArgs e)
        {
            // Marking the Hold as handled stops the context menu from opening while items are
            // being selected.
            if (ViewModel.IsSelectionEnable)
                e.Handled = true;
        }

        /// <summary>
        /// Records the open menu so Add and Search are ignored, and makes the page ignore hits
        /// while the menu is shown.
        /// </summary>
        private void ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            this._contextMenu = sender as ContextMenu;
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Restores input and lets the application-bar actions run again.
        /// </summary>
        private void ContextMenuClosed(object sender, RoutedEventArgs e)
        {
            this._contextMenu = null;
            IsHitTestVisible = true;
        }

        /// <summary>
        /// Context-menu action for the held row. Highlights are redrawn because removing a row
        /// changes which TextBlocks are shown.
        /// </summary>
        private void UnAllowTap(object sender, RoutedEventArgs e)
        {
            if (_tappedAllowedlistNumber != null)
            {
                RemoveAllowlistItem();
                MakeKeywordsHighlight();
            }
        }

        /// <summary>
        /// Records the held row's item, only outside selection mode, so the context menu knows
        /// which number to remove.
        /// </summary>
        private void HyperlinkButton_Hold(object sender, GestureEventArgs e)
        {
            if (!ViewModel.IsSelectionEnable)
            {
                HyperlinkButton hyperlinkButton = sender as HyperlinkButton;
                if (hyperlinkButton != null)
                {
                    _tappedAllowedlistNumber = hyperlinkButton.DataContext as AllowedListNumber;
                }
            }
        }

        /// <summary>
        /// Event handlers for the allowed list item Tap gesture event
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void AllowedlistItemTextBlockTap(object sender, GestureEventArgs e)
        {
            // Outside selection mode a tap opens the profile page, and only when
            // AppData.IsChinaVariant() is true. Inside selection mode it toggles the item's
            // selection.
            StackPanel stackPanel = sender as StackPanel;
            if (stackPanel != null)
            {
                AllowedListNumber allowedlistNumber = stackPanel.DataContext as AllowedListNumber;
                if (allowedlistNumber != null)
                {
                    if (!ViewModel.IsSelectionEnable)
                    {
                        // The number is URI-escaped so characters such as '+' survive the query
                        // string. The origin is passed as the enum's integer value.
                        if (AppData.IsChinaVariant())
                        {
                            // open allowed list profile page
                            this.NavigationService.Navigate(new Uri(String.Format("{0}?{1}={2}&{3}={4}", ViewPaths.ProfilePagePath, ProfilePage.ParamPhoneNumber, Uri.EscapeDataString(allowedlistNumber.Number), SpamFilterConstants.FromWhereToProfileKey, (int)SpamFilterConstants.FromWhereToProfile.Allowlist), UriKind.Relative));
                        }
                    }
                    else
                    {
                        // The tap flips IsSelected itself and keeps _selectedItems in step.
                        // Reaching zero selections leaves selection mode.
                        allowedlistNumber.IsSelected = !allowedlistNumber.IsSelected;
                        if (allowedlistNumber.IsSelected)
                        {
                            _selectedItems.Add(allowedlistNumber);
                        }
                        else
                        {
                            _selectedItems.Remove(allowedlistNumber);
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

        /// <summary>
        /// Unlike the row tap, this does not flip IsSelected. It reads the value the checkbox
        /// already holds and updates _selectedItems to match.
        /// </summary>
        private void CheckBox_Tap(object sender, GestureEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                AllowedListNumber allowedlistNumber = checkBox.DataContext as AllowedListNumber;
                if (allowedlistNumber != null && ViewModel.IsSelectionEnable)
                {
                    if (allowedlistNumber.IsSelected)
                    {
                        _selectedItems.Add(allowedlistNumber);
                    }
                    else
                    {
                        _selectedItems.Remove(allowedlistNumber);
                    }
                    if (_selectedItems.Count == 0)
                    {
                        ViewModel.IsSelectionEnable = false;
                    }
                    UpdatePageLayout();
                }
            }
        }

        /// <summary>
        /// Rows realized during a scroll are not yet highlighted, so highlighting is redone when
        /// the list stops or starts its inertia animation.
        /// </summary>
        private void ListBoxAllowedlist_ManipulationStateChanged(object sender, EventArgs e)
        {
            if (_longListSelector.ManipulationState == ManipulationState.Idle || _longListSelector.ManipulationState == ManipulationState.Animating)
            {
                MakeKeywordsHighlight();
            }
        }

        /// <summary>
        /// Find TextBlock with Tipped Highlight every time after changing events like PullDown, ScrollChanged.
        /// </summary> 
        private void ListBoxAllowedlist_MouseMove(object sender, MouseEventArgs e)
        {
            // Moving focus to the selector takes it from the search box, so the box's LostFocus
            // handler can put the placeholder back and stop live searching. Highlighting is then
            // redone for the rows now visible.
            _longListSelector.Focus();
            MakeKeywordsHighlight();
        }
    }
}
