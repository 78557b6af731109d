/*
 * Shows the profile of one phone number with a single app bar action whose label and effect depend
 * on the list the page was opened from: blacklist, allowlist, blocked calls or blocked messages.
 * OnNavigatedTo reads the number, an optional blocked date-time and the source list from the query
 * string. When AppData holds no phone book contacts yet it loads them first and calls Show once
 * the search completes; otherwise it calls Show at once. Show fills the header from
 * ProfileViewModel and sets the button, and buttonClick later switches on the same source value,
 * so the two switches must stay in step. Tapping the number starts a call, and the save-contact
 * task hands the saved number to other view models.
 */
using System;
using System.Linq;
using System.Windows;
using NokiaApplicationBarIconButton = Microsoft.Phone.Shell.ApplicationBarIconButton;
using NokiaApplicationBarMenuItem = Microsoft.Phone.Shell.ApplicationBarMenuItem;
using NokiaApplicationBar = Microsoft.Phone.Shell.ApplicationBar;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using Nokia.SpamFilter.UI.ViewModels;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI.Resources;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class ProfilePage : BasePhoneApplicationPage
    {
        /// <summary>
        /// Query string keys used when navigating here, for example
        /// ?b=&lt;number&gt;&amp;bd=&lt;blocked time&gt;.
        /// </summary>
        public const string ParamBlockedDateTime = "bd"; 
        public const string ParamPhoneNumber = "b";

        /// <summary>
        /// Parsed from the query string in OnNavigatedTo; if the key is missing it keeps its
        /// current value, which on a new page is the enum default.
        /// </summary>
        private SpamFilterConstants.FromWhereToProfile _fromWhereToProfile;
        private string _paramPhoneNumber;
        private string _paramBlockedDateTime;
        private SavePhoneNumberTask _savePhoneNumberTask;
        /// <summary>
        /// Written only by ShowBlockMsglistNumProfile and read by
        /// HandleButtonClickForBlockMsgProfile, so a click acts on the same message that chose the
        /// button label.
        /// </summary>
        private Message _latestBlockedMessage;
        /// <summary>
        /// Cleared just before the save task opens and set when the task completes.
        /// </summary>
        private bool _saveContactCompleted;

        /// <summary>
        /// Get ProfileViewModel for PhoneNumberPage
        /// </summary>
        public ProfileViewModel ViewModel
        {
            get
            {
                // When DataContext is null, each access builds a fresh ProfileViewModel that is
                // not stored; a DataContext of another type gives null from the as cast.
                return (DataContext ?? new ProfileViewModel()) as ProfileViewModel;
            }
        }

        public ProfilePage()
        {
            InitializeComponent();

            // The one button is added here before any navigation; the Show methods later change
            // only its text and icon, reaching it as Buttons[0].
            BuildAppBar();

            _savePhoneNumberTask = new SavePhoneNumberTask();
            // The handler is attached once and the same task object is reused for every save.
            _savePhoneNumberTask.Completed += SavePhoneNumberTaskCompleted;
            _saveContactCompleted = false;
        }
        
        #region Enable save the phone number of contact
        /// <summary>
        /// Save contact to phonebook
        /// </summary>
        private void SaveToPhoneBook(object sender, EventArgs e)
        {
            // Any exception from setting the number or showing the task is caught and ignored,
            // leaving the page as it was.
            try
            {
                _savePhoneNumberTask.PhoneNumber = ViewModel.PhoneNumberString;
                _saveContactCompleted = false;
                _savePhoneNumberTask.Show();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The handler function called by save pnone number task completed.
        /// </summary>
        private void SavePhoneNumberTaskCompleted(object sender, TaskEventArgs e)
        {
            _saveContactCompleted = true;
            // The chained assignment gives one saved number to the SaveAsContactPhoneNumber member
            // of four view model types.
            BlacklistViewModel.SaveAsContactPhoneNumber = AllowedListViewModel.SaveAsContactPhoneNumber = BlockedCallsViewModel.SaveAsContactPhoneNumber = BlockedThreadsViewModel.SaveAsContactPhoneNumber = _savePhoneNumberTask.PhoneNumber;
        }
        #endregion

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // TryGetValue leaves a field null when its key is absent; later code tests the number
            // for null (IsInBlackList and both list views) and the date-time for empty.
            NavigationContext.QueryString.TryGetValue(ParamPhoneNumber, out _paramPhoneNumber);
            NavigationContext.QueryString.TryGetValue(ParamBlockedDateTime, out _paramBlockedDateTime);

            string fromWhereToProfile;
            NavigationContext.QueryString.TryGetValue(SpamFilterConstants.FromWhereToProfileKey, out fromWhereToProfile);
            if (!string.IsNullOrEmpty(fromWhereToProfile))
            {
                // The parameter carries the enum's integer value; a non-numeric string makes
                // int.Parse throw here.
                _fromWhereToProfile = (SpamFilterConstants.FromWhereToProfile)int.Parse(fromWhereToProfile);
            }

            // Show runs in both branches: directly when contacts are cached, or from
            // ContactsSearchCompleted after the contact search finishes.
            if (AppData.PhoneBookContacts == null)
            {
                LoadContactsFromPhoneBook();
            }
            else
            {
                Show();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Leaving with an empty allowlist turns off the schedule's allowlist option, for
            // example after the last allowlisted number was removed on this page.
            if (AppData.GetAllowlistAmount() == 0)
            {
                var settingViewModel = (Application.Current.Resources["Locator"] as ViewModelLocator).SettingsViewModel;
                settingViewModel.AppSettings.ScheduleSection.EnableAllowList = false;
            }
        }

        protected override void ContactsSearchCompleted(object sender, Microsoft.Phone.UserData.ContactsSearchEventArgs e)
        {
            // The base handler runs first, and Show follows only once the contact search has
            // finished.
            base.ContactsSearchCompleted(sender, e);
            Show();
        }

        /// <summary>
        /// Show UI elements
        /// </summary>
        private void Show()
        {
            // The header is filled for every source; a source value matching no case leaves the
            // button as BuildAppBar set it.
            ShowCommonUI();

            switch (_fromWhereToProfile)
            {
                case SpamFilterConstants.FromWhereToProfile.BlackList:
                    ShowBlacklistNumProfile();
                    break;

                case SpamFilterConstants.FromWhereToProfile.Allowlist:
                    ShowAllowlistNumProfile();
                    break;

                case SpamFilterConstants.FromWhereToProfile.BlockCallList:
                    ShowBlockCalllistNumProfile();
                    break;

                case SpamFilterConstants.FromWhereToProfile.BlockMsgList:
                    ShowBlockMsglistNumProfile();
                    break;
            }
        }

        /// <summary>
        /// Show the commom part of the page.
        /// </summary>
        private void ShowCommonUI()
        {
            // The title is cleared first so a missing number leaves it empty instead of showing an
            // earlier value.
            ApplicationTitle.Text = string.Empty;
            // With no number parameter the view model is not loaded and the phone number text
            // keeps its current value.
            if (!string.IsNullOrEmpty(_paramPhoneNumber))
            {
                //avoid create again during load phonebook contact
                if (!ViewModel.IsDataLoaded)
                {
                    ViewModel.LoadData(_paramPhoneNumber);
                }
                else
                {
                    //reload when coming back to the page, such as from save contact or history.
                    if (_navigationMode != NavigationMode.New)
                    {
                        ViewModel.LoadData(_paramPhoneNumber);
                    }
                }

                TextBlockPhoneNumberString.Text = ViewModel.PhoneNumberString;

                // A contact name, when present, replaces the number in the title and is
                // upper-cased.
                if (string.IsNullOrEmpty(ViewModel.ContactName))
                {
                    ApplicationTitle.Text = ViewModel.PhoneNumberString;
                }
                else
                {
                    ApplicationTitle.Text = ViewModel.ContactName.ToUpper();
                }


            }
        }

        /// <summary>
        /// Build appbar according to placement type of sender page
        /// </summary>
        private void BuildAppBar()
        {
            // The button starts with the unblock icon; each Show method then sets the text and
            // icon for its source list.
            NokiaApplicationBarIconButton actionButton = CancelButton;
            actionButton.IconUri = UnblockButtonUri;
            actionButton.Click += buttonClick;
            ApplicationBar.Buttons.Add(actionButton);
        }

        /// <summary>
        /// Display Blocked Numbers Profile Page
        /// </summary>
        private void ShowBlacklistNumProfile()
        {
            TextBlockBlockedCallDateTime.Visibility = Visibility.Collapsed;
            TextBlockStatus.Visibility = Visibility.Collapsed;
            TextBlockEmpty.Visibility = Visibility.Collapsed;
            TextBlockPhoneNumberString.Visibility = Visibility.Visible;

            (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton).Text = SpamFilter.UI.Resources.Resources.AppBar_Button_UnBlocked;
            (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton).IconUri = UnblockButtonUri;
        }

        /// <summary>
        /// Display  Allowlist Profile Page
        /// </summary>
        private void ShowAllowlistNumProfile()
        {
            TextBlockBlockedCallDateTime.Visibility = Visibility.Collapsed;
            TextBlockStatus.Visibility = Visibility.Collapsed;
            TextBlockEmpty.Visibility = Visibility.Collapsed;
            TextBlockPhoneNumberString.Visibility = Visibility.Visible;

            (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton).Text = "Allowlist_Removed";
            (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton).IconUri = DeleteButtonUri;
        }

        private void ShowBlockCalllistNumProfile()
        {
            // Only the blocked-call view shows the date-time line from the start, filled from the
            // bd parameter when that is non-empty.
            TextBlockBlockedCallDateTime.Visibility = Visibility.Visible;
            TextBlockStatus.Visibility = Visibility.Collapsed;
            TextBlockEmpty.Visibility = Visibility.Collapsed;
            TextBlockPhoneNumberString.Visibility = Visibility.Visible;
          
            if (!string.IsNullOrEmpty(_paramBlockedDateTime))
            {
                TextBlockBlockedCallDateTime.Text = _paramBlockedDateTime;
            }
            // The label follows the current blacklist state: Unblock when the number is
            // blacklisted, Block otherwise; without a number the button is left unchanged.
            if (_paramPhoneNumber != null)
            {
                if (this.IsInBlackList())
                {
                    (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton).Text = SpamFilter.UI.Resources.Resources.AppBar_Button_UnBlocked;
                    (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton).IconUri = UnblockButtonUri;
                }
                else
                {
                    (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton).Text = SpamFilter.UI.Resources.Resources.AppBar_Button_Blocked;
                    (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton).IconUri = BlockButtonUri;
                }
            }
        }

        private void ShowBlockMsglistNumProfile()
        {
            TextBlockBlockedCallDateTime.Visibility = Visibility.Collapsed;
            TextBlockStatus.Visibility = Visibility.Collapsed;
            TextBlockEmpty.Visibility = Visibility.Collapsed;
            TextBlockPhoneNumberString.Visibility = Visibility.Visible;

            if (_paramPhoneNumber != null)
            {
                var blockedMessages = AppData.RawBlockedMessages;
                if (blockedMessages != null)
                {
                    // Picks the most recent blocked message from this number, matching
                    // any form of it; it stays null when there is none.
                    this._latestBlockedMessage = blockedMessages.Where(m => string.IsNullOrEmpty(m.PhoneNumber) ? _paramPhoneNumber == SpamFilterConstants.EmptyPhoneNumber : PhoneNumbersUtils.IsSameNumber(7, m.PhoneNumber, _paramPhoneNumber))
                                                               .OrderByDescending(m => m.DateTime).FirstOrDefault();
                }
                // The date-time comes from the view model's thread lookup, and the line is shown
                // only when that text is non-empty.
                TextBlockBlockedCallDateTime.Text = this.ViewModel.GetThreadDatetime(_paramPhoneNumber);
                if (!string.IsNullOrEmpty(TextBlockBlockedCallDateTime.Text))
                {
                    TextBlockBlockedCallDateTime.Visibility = Visibility.Visible;
                }

                NokiaApplicationBarIconButton actionButton = (ApplicationBar.Buttons[0] as NokiaApplicationBarIconButton);
                // With a message blocked for a reason containing "bl", the label is Unblock or
                // Block by blacklist state. Otherwise it is Unblock if blacklisted, Block if
                // whitelisted, else Trust. With no matching message the button is left unchanged.
                if (this._latestBlockedMessage != null)
                {

                    if (this._latestBlockedMessage.BlockedBy.Contains("bl"))
                    {
                        if (this.IsInBlackList())
                        {
                            actionButton.Text = SpamFilter.UI.Resources.Resources.AppBar_Button_UnBlocked;
                            actionButton.IconUri = UnblockButtonUri;
                        }
                        else
                        {
                            actionButton.Text = SpamFilter.UI.Resources.Resources.AppBar_Button_Blocked;
                            actionButton.IconUri = BlockButtonUri;
                        }
                    }
                    else
                    {
                        if (this.IsInBlackList())
                        {
                            actionButton.Text = SpamFilter.UI.Resources.Resources.AppBar_Button_UnBlocked;
                            actionButton.IconUri = UnblockButtonUri;
                        }
                        else if (AppData.InWhitelist(this.ViewModel.PhoneNumberString))
                        {
                            actionButton.Text = SpamFilter.UI.Resources.Resources.AppBar_Button_Blocked;
                            actionButton.IconUri = BlockButtonUri;
                        }
                        else
                        {
                            actionButton.Text = SpamFilter.UI.Resources.Resources.AppBar_Button_Trust;
                            actionButton.IconUri = TrustButtonUri;
                        }
                    }
                }
            }
        }

        #region Private function
        /// <summary>
        /// Entering page from different places is handle differently
        /// </summary>
        private void buttonClick(object sender, EventArgs e)
        {
            // Clicks do nothing while _contextMenu is non-null; otherwise the source list picks
            // the action, mirroring the switch in Show.
            if (this._contextMenu == null)
            {
                switch (_fromWhereToProfile)
                {
                    case SpamFilterConstants.FromWhereToProfile.BlackList:
                        this.UnblockPhoneNumber();
                        break;

                    case SpamFilterConstants.FromWhereToProfile.Allowlist:
                        this.RemoveFromAllowlist();
                        break;

                    case SpamFilterConstants.FromWhereToProfile.BlockCallList:
                        this.HandleButtonClickForBlockCallProfile();
                        break;

                    case SpamFilterConstants.FromWhereToProfile.BlockMsgList:
                        this.HandleButtonClickForBlockMsgProfile();
                        break;
                }
            }
        }

        /// <summary>
        /// Remove phone number from black list
        /// </summary>
        private void UnblockPhoneNumber()
        {
            // The sync runs before the view model changes the list, then a toast shows and the
            // page goes back.
            this.SyncBlockedCallAndSMS();
            ViewModel.UnblockNumber();
            ShowToast(SpamFilter.UI.Resources.Resources.Notification_Text_UnblockedFromBlockedList);
            GoToLastPage();
        }

        /// <summary>
        /// Remove numbers from Allowlist
        /// </summary>
        private void RemoveFromAllowlist()
        {
            // The view model removes the number, and the toast text is the literal shown rather
            // than a resource lookup.
            ViewModel.RemoveFromAllowlist();
            ShowToast("Allowlist_Removed");
            GoToLastPage();
        }

        private void HandleButtonClickForBlockCallProfile()
        {
            if (this.IsInBlackList())
            {
                this.UnblockPhoneNumber();
            }
            else
            {
                // The limit is checked before blocking: when the count already equals or exceeds
                // MaximumBlacklistItem nothing is added and a prompt is shown instead.
                if (AppData.GetBlacklistAmount() >= SpamFilterConstants.MaximumBlacklistItem)
                {
                    ShowBlacklistMoreThanMax();
                }
                else
                {
                    BlockPhoneNumber();
                }
            }
        }

        /// <summary>
        /// Block Phone Number
        /// </summary>
        private void BlockPhoneNumber()
        {
            this.SyncBlockedCallAndSMS();
            ViewModel.BlockNumber();
            ShowToast(SpamFilter.UI.Resources.Resources.Notification_Text_Blocked);
            GoToLastPage();
        }

        /// <summary>
        /// When the blacklist is already full, go back and show a prompt box
        /// </summary>
        private void ShowBlacklistMoreThanMax()
        {
            // The page goes back first, and BeginInvoke queues the message box to run after this
            // handler returns rather than showing it over the profile.
            GoToLastPage();

            this.Dispatcher.BeginInvoke(() =>
                {
                    string title = SpamFilter.UI.Resources.Resources.Prompt_Title_BlackListAddedOneMoreThanMax;
                    string note = SpamFilter.UI.Resources.Resources.Prompt_Notes_BlackListAddedOneMoreThanMax;
                    MessageBox.Show(note, title, MessageBoxButton.OK);

                });
        }

        /// <summary>
        /// Mark this phone number as a trusted source.
        /// </summary>
        private void TrustNumber()
        {
            // A toast appears only when TrustPhoneNumber returns true; the caller goes back either
            // way.
            if (ViewModel.TrustPhoneNumber())
            {
                ShowToast(SpamFilter.UI.Resources.Resources.Notification_Text_Trusted);
            }
        }

        /// <summary>
        /// Entering page from different places is handle differently
        /// </summary>
        private void HandleButtonClickForBlockMsgProfile()
        {
            // An already blacklisted number is unblocked no matter which label the message view
            // chose.
            if (this.IsInBlackList())
            {
                this.UnblockPhoneNumber();
            }
            else
            {
                // The condition repeats the choice made in ShowBlockMsglistNumProfile, so the action
                // matches the label; with no blocked message, a number not yet trusted is trusted.
                if ((this._latestBlockedMessage != null && this._latestBlockedMessage.BlockedBy.Contains("bl")) || AppData.InWhitelist(this.ViewModel.PhoneNumberString))
                {
                    if (AppData.GetBlacklistAmount() >= SpamFilterConstants.MaximumBlacklistItem)
                    {
                        this.ShowBlacklistMoreThanMax();
                    }
                    else
                    {
                        this.BlockPhoneNumber();
                    }
                }
                else
                {
                    this.TrustNumber();
                    // The other paths have already gone back.
                    GoToLastPage();
                }
            }
        }

        private bool IsInBlackList()
        {
            // Checks the raw query number rather than the view model's formatted string; a null
            // number gives false without calling AppData.
            return _paramPhoneNumber != null && AppData.InBlacklistMDTM(_paramPhoneNumber);
        }

        /// <summary>
        /// TapTextBlockPhoneNumber,call  phone number to page about call
        /// </summary>
        private void TextBlockPhoneNumberTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only a TextBlock as the tap's original source starts a call, which dials
            // ViewModel.PhoneNumber.Number while the page displays PhoneNumberString.
            var textblock = e.OriginalSource as TextBlock;
            if (textblock != null)
            {
                var callTask = new PhoneCallTask();
                callTask.PhoneNumber = ViewModel.PhoneNumber.Number;
                if (!string.IsNullOrEmpty(ViewModel.ContactName))
                {
                    callTask.DisplayName = ViewModel.ContactName;
                }
                callTask.Show();
            }
        }

        /// <summary>
        /// Go to last page
        /// </summary>
        private void GoToLastPage()
        {
            // With no back entry the page stays open, though any toast shown before this call
            // still appears.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
        #endregion
    }
}
