/*
 * A base page for the app's phone pages that builds application bar buttons and icon URIs on
 * demand, picks system tray colors by theme, loads phone book contacts into the shared AppData,
 * and stops the page from being used when AppData.IsOBALaunched reports false. On every Loaded the
 * page runs DetectOBA; if the check fails it sets _obaError, blocks input and hides the
 * application bar. The app then terminates when the error prompt is dismissed, on the back key, or
 * on navigating away. Navigating away also closes any context menu held in _contextMenu and raises
 * NavigatedFrom.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Resources;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.UserData;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.UI.Views.UserControls;
using System.Collections.Generic;
using Nokia.SpamFilter.Common.Enum;
using Nokia.SpamFilter.Common.Parser;
using Nokia.SpamFilter.UI.Enums;
using System.ComponentModel;

namespace Nokia.SpamFilter.UI.Views
{
    public class BasePhoneApplicationPage : PhoneApplicationPage
    {
        public delegate void NavigatedFromDelegate();

        /// <summary>
        /// Set only by DetectOBA; the back key and navigated-from handlers reset it to false before
        /// terminating.
        /// </summary>
        protected bool _obaError = false;
        /// <summary>
        /// Derived pages assign the menu they open here, so HideContextMenu can close it when the
        /// page is left.
        /// </summary>
        protected ContextMenu _contextMenu = null;

        /// <summary>
        /// Recorded on each OnNavigatedTo so derived pages can tell a new navigation from a back
        /// navigation.
        /// </summary>
        protected NavigationMode _navigationMode;

        /// <summary>
        /// Called once per OnNavigatedFrom, after the context menu is closed and before the
        /// error-quit check.
        /// </summary>
        public NavigatedFromDelegate NavigatedFrom { get; set; }

        /// <summary>
        /// Each getter builds a new button on every read, so a Click handler attached to one
        /// instance is not present on the next read; SearchNumberButton and SearchButton produce
        /// identical buttons.
        /// </summary>
        public ApplicationBarIconButton SearchNumberButton
        {
            get
            {
                return new ApplicationBarIconButton { IconUri = new Uri("/Images/appbar.feature.search.rest.png", UriKind.Relative), Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Search };
            }
        }

        public ApplicationBarIconButton SearchButton
        {
            get
            {
                return new ApplicationBarIconButton { IconUri = new Uri("/Images/appbar.feature.search.rest.png", UriKind.Relative), Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Search };
            }
        }
        public ApplicationBarIconButton PinToStartButton
        {
            get
            {
                return new ApplicationBarIconButton { IconUri = new Uri("/Images/appbar.pin.png", UriKind.Relative), Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_MenuItem_BlockedCallPinToStart };
            }
        }
        public ApplicationBarIconButton CancelButton
        {
            get
            {
                return new ApplicationBarIconButton { IconUri = new Uri("/Images/appbar.cancel.rest.png", UriKind.Relative), Text = "Cancel" };
            }
        }
        public ApplicationBarIconButton SaveButton
        {
            get
            {
                return new ApplicationBarIconButton { IconUri = new Uri("/Images/appbar.save.rest.png", UriKind.Relative) };
            }
        }
        public ApplicationBarIconButton AddButton
        {
            get
            {
                return new ApplicationBarIconButton { IconUri = new Uri("/Images/appbar.add.rest.png", UriKind.Relative), Text = "add" };
            }
        }
        public ApplicationBarIconButton TrustButton
        {
            get
            {
                return new ApplicationBarIconButton { IconUri = new Uri("/Images/trust.png", UriKind.Relative), Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Trust };
            }
        }
        public ApplicationBarIconButton DoneButton
        {
            get
            {
                // Uses the same white-background test as IsLightTheme: a light theme gets the
                // black check icon, any other background gets the default one; both use the Trust
                // resource text.
                object backgroundColor = Resources["PhoneBackgroundColor"];
                if (backgroundColor.ToString().Equals("#FFFFFFFF"))
                {
                    return new ApplicationBarIconButton { IconUri = new Uri("/Images/check_Black.png", UriKind.Relative), Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Trust };
                }
                else
                {
                    return new ApplicationBarIconButton { IconUri = new Uri("/Images/check.png", UriKind.Relative), Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Trust };
                }
            }
        }


        public Uri SelectButtonUri
        {
            get
            {
                return new Uri("/Images/appbar.select.png", UriKind.Relative);
            }
        }

        public Uri DeleteButtonUri
        {
            get
            {
                return new Uri("/Images/appbar.Delete.rest.png", UriKind.Relative);
            }
        }

        public Uri TrustButtonUri
        {
            get
            {
                return new Uri("/Images/trust.png", UriKind.Relative);
            }
        }
        public Uri UnblockButtonUri
        {
            get
            {
                return new Uri("/Images/appbar.unblock.png", UriKind.Relative);
            }
        }
        public Uri BlockButtonUri
        {
            get
            {
                return new Uri("/Images/appbar.block.png", UriKind.Relative);
            }
        }

        /// <summary>
        /// FindName looks the element up by its XAML name, and the as cast yields null if it is
        /// missing or is not a Panel.
        /// </summary>
        public Panel LayoutRoot
        {
            get
            {
                return FindName("LayoutRoot") as Panel;
            }
        }
        
        public Panel ContentPanel
        {
            get
            {
                return FindName("ContentPanel") as Panel;
            }
        }

        public bool IsLightTheme
        {
            get
            {
                // Compares the string form of the theme background resource with opaque white, so
                // "#FFFFFFFF" gives true and a dark background such as "#FF000000" gives false.
                object backgroundColor = Resources["PhoneBackgroundColor"];
                if (backgroundColor.ToString().Equals("#FFFFFFFF"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public BasePhoneApplicationPage()
        {
            // Hooked in the base constructor so every derived page gets the OBA check on load and
            // the quit-on-back behaviour without its own wiring.
            Loaded += new RoutedEventHandler(BasePhoneApplicationPageLoaded);
            BackKeyPress+=new EventHandler<CancelEventArgs>(BasePhoneApplicationPageBackKeyPress);
        }

        /// <summary>
        /// The page's ApplicationBar must already exist, because the button is added straight to
        /// its Buttons collection.
        /// </summary>
        public void CreateSearchNumberAppBarIcon()
        {
            ApplicationBarIconButton appBarIcon = SearchNumberButton;

            appBarIcon.Click += new EventHandler(SearchNumberButtonClick);

            this.ApplicationBar.Buttons.Add(appBarIcon);
        }

        /// <summary>
        /// Chooses one of four AppData colors: popup or normal background, each in a light or a
        /// dark variant picked by IsLightTheme.
        /// </summary>
        public void ChangeSystemTrayBackground(bool isPopup)
        {
            if (isPopup)
            {
                if (IsLightTheme)
                {
                    SystemTray.SetBackgroundColor(this, AppData.LightPopupBackground);
                }
                else
                {
                    SystemTray.SetBackgroundColor(this, AppData.DarkPopupBackground);
                }
            }
            else
            {
                if (IsLightTheme)
                {
                    SystemTray.SetBackgroundColor(this, AppData.LightBackground);
                }
                else
                {
                    SystemTray.SetBackgroundColor(this, AppData.DarkBackground);
                }
            }
        }

        public virtual void OnBackKeyPress()
        {
        }

        protected void LoadContactsFromPhoneBook()
        {
            // The shared list is replaced with an empty one before the search starts; the
            // asynchronous SearchCompleted callback fills it later.
            AppData.PhoneBookContacts = new List<Models.Contact>();
            Microsoft.Phone.UserData.Contacts contacts = new Microsoft.Phone.UserData.Contacts();
            contacts.SearchCompleted += new EventHandler<ContactsSearchEventArgs>(ContactsSearchCompleted);
            // An empty filter with FilterKind.None asks for every contact in the phone book.
            contacts.SearchAsync(string.Empty, Microsoft.Phone.UserData.FilterKind.None, null);
        }

        protected virtual void ContactsSearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            int addedCount = 0;
            // If the list was cleared before results arrive, a new search is started and fills it
            // instead of this pass.
            if (AppData.PhoneBookContacts == null)
            {
                LoadContactsFromPhoneBook();
                return;
            }
            foreach (Microsoft.Phone.UserData.Contact item in e.Results)
            {
                Models.Contact contact = new Models.Contact();
                contact.Name = item.DisplayName;
                // Only contacts with at least one phone number go into the list; a contact with no
                // numbers is skipped entirely.
                if (item.PhoneNumbers.Count() > 0)
                {
                    contact.PhoneNumbers = new List<Models.PhoneNumber>();

                    foreach (Microsoft.Phone.UserData.ContactPhoneNumber phoneNumber in item.PhoneNumbers)
                    {
                        Models.PhoneNumber number = new Models.PhoneNumber();
                        number.Number = phoneNumber.PhoneNumber;
                        contact.PhoneNumbers.Add(number);
                    }
                    AppData.PhoneBookContacts.Add(contact);
                    addedCount++;
                }
            }
        }

        /// <summary>
        /// Returns true when the stored count is at or above MaximumBlacklistItem and shows the
        /// limit message as a side effect; for example, with a limit of 100 and 100 stored entries
        /// it returns true and prompts.
        /// </summary>
        public bool IsBlockListFull()
        {
            if (AppData.GetBlacklistAmount() >= SpamFilterConstants.MaximumBlacklistItem)
            {
                ShowBlacklistMoreThanMax();
                return true;
            }
            return false;
        }

        public void ShowBlacklistMoreThanMax()
        {
            string title = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_BlackListAddedOneMoreThanMax;
            string content = Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_BlackListAddedOneMoreThanMax;
            // MessageBox.Show blocks until the user taps OK, so IsBlockListFull returns only after
            // the message is dismissed.
            MessageBox.Show(content,
                     title,
                     MessageBoxButton.OK);
        }

        /// <summary>
        /// Blocked list SMS
        /// </summary>
        protected void SyncBlockedCallAndSMS()
        {
            AppData.SyncBlockedCallAndSMS();

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            _navigationMode = e.NavigationMode;
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Any open context menu is closed before leaving so it does not stay on screen, and
            // the reference is dropped.
            HideContextMenu();

            if (NavigatedFrom != null)
            {
                NavigatedFrom();
            }
            if (_obaError)
            {
                // The flag is cleared before Terminate so the quit path runs only once.
                _obaError = false;
                QuitApp();
            }
        }

        protected void HideContextMenu()
        {
            if(_contextMenu != null && _contextMenu.IsOpen)
            {
                _contextMenu.Close();    
            }
            _contextMenu = null;
        }

        /// <summary>
        /// If IsOBALaunched throws, the prompt is still shown but _obaError keeps its value, so the
        /// Loaded handler does not lock the page; quitting then happens only through the prompt's
        /// OK callback.
        /// </summary>
        protected void DetectOBA()
        {
            try
            {
                if (!AppData.IsOBALaunched())
                {
                    _obaError = true;
                    // Orientation is fixed to portrait while the error state is in effect.
                    SupportedOrientations = SupportedPageOrientation.Portrait;

                    ShowOBAErrorMessageBox();
                }
            }
            catch
            {
                this.ShowOBAErrorMessageBox();
            }
        }


        protected void ShowToast(string content)
        {
            AppData.SendToast(content, string.Empty, string.Empty);
        }
        #region Private

        void BasePhoneApplicationPageBackKeyPress(object sender, CancelEventArgs e)
        {
            // Same quit path as OnNavigatedFrom, so leaving the page with the back key while in
            // the error state terminates the app.
            if (_obaError)
            {
                _obaError = false;
                QuitApp();
            }
        }

        void SearchNumberButtonClick(object sender, EventArgs e)
        {
            Uri uri = new Uri(ViewPaths.SearchLocationPagePath, UriKind.Relative);
            this.NavigationService.Navigate(uri);
        }

        void ShowOBAErrorMessageBox()
        {
            // QuitApp is the OK callback, so dismissing the prompt ends the app; no handler is
            // passed for the second callback.
            MessageBoxPrompt.Show(this,
                                Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_OBAError,
                                Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_OBAError,
                                MessageBoxPromptButtonType.Ok,
                                QuitApp,
                                null);
        }

        void QuitApp()
        {
            // Application.Terminate ends the process at once, so code after a QuitApp call does
            // not run.
            Application.Current.Terminate();
        }

        #endregion

        #region Event Handlers

        void BasePhoneApplicationPageLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on each Loaded event, so the check repeats whenever the page is loaded again.
            DetectOBA();

            if (_obaError)
            {
                // Turning off hit testing on the root blocks every tap on the page behind the
                // prompt; LayoutRoot is null if the page's XAML has no Panel named LayoutRoot.
                LayoutRoot.IsHitTestVisible = false;
                ApplicationBar.IsVisible = false;
            }
        }
        #endregion
    }
}
