/*
 * Shows the blocked SMS messages of one sender, or a single message from a private number, and
 * lets the user trust, block or unblock that sender. OnNavigatedTo reads the number and message id
 * from the query string and the private-blocking setting, then either starts a phone-book contact
 * search, whose completion calls Show, or calls Show at once. Show finds the newest message, sets
 * the title and status text, and refreshes the single app bar button, whose label and action
 * follow the same decision table in UpdateApplicationBar and AppBarButtonClick. Holding a list
 * item records it as the target of the context menu's delete and move actions. Leaving the page
 * syncs, persists deletions and clears the cached state.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.UserData;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.UI.Resources;
using Nokia.SpamFilter.UI.Utils;
using Nokia.SpamFilter.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Windows.Phone.PersonalInformation;
using Windows.Phone.PersonalInformation.Provisioning;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class BlockedMessagesInThreadPage : BasePhoneApplicationPage
    {
        /// <summary>
        /// Query-string key for the sender's number.
        /// </summary>
        public const string ParamPhoneNumber = "pn";

        /// <summary>
        /// Query key for the message id, which identifies the single message shown when the sender
        /// is a private number.
        /// </summary>
        public const string ParamSMSId = "id";

        /// <summary>
        /// Item most recently held in the list, and the target of the context menu actions; reset
        /// by Clear.
        /// </summary>
        private BlockedMessage _tappedBlockedMessage;

        /// <summary>
        /// Newest message from this sender, set by Show; its BlockedBy value steers the app bar
        /// button.
        /// </summary>
        private Message _latestBlockedMessage;

        /// <summary>
        /// Private-number blocking setting; it stays false when the setting has never been stored.
        /// </summary>
        private bool _enablePrivate;

        /// <summary>
        /// Sender number from the query string; it is null when the key is absent, which makes most
        /// actions return early.
        /// </summary>
        private string _phoneNumber;

        private string _smsId;

        /// <summary>
        /// Cached whitelist membership, set by Show and updated by TrustNumber and BlockPhoneNumber
        /// so the button can be refreshed without querying again.
        /// </summary>
        private bool _inWhitelist;

        private Nokia.SpamFilter.UI.Models.Contact _contact;

        /// <summary>
        /// The page's DataContext doubles as the view model; the getter yields null if some other
        /// object was assigned.
        /// </summary>
        public BlockedMessagesInTheadViewModel ViewModel
        {
            get
            {
                return this.DataContext as BlockedMessagesInTheadViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// The app bar is built once here; UpdateApplicationBar later rewrites Buttons[0] in place,
        /// so the trust button must stay the first button.
        /// </summary>
        public BlockedMessagesInThreadPage()
        {
            this.InitializeComponent();
            this.BuildApplicationBar();
            this.Loaded += new RoutedEventHandler(this.BlockedMessagesInThreadPageLoaded);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // A key that is present but empty becomes the empty-number placeholder, so the
            // IsNullOrEmpty guards elsewhere do not treat the thread as missing.
            if (base.NavigationContext.QueryString.TryGetValue(ParamPhoneNumber, out this._phoneNumber) && string.IsNullOrEmpty(this._phoneNumber))
            {
                this._phoneNumber = SpamFilterConstants.EmptyPhoneNumber;
            }
            if (base.NavigationContext.QueryString.TryGetValue(ParamSMSId, out this._smsId) && string.IsNullOrEmpty(this._smsId))
            {
                // An empty id is replaced by a fixed placeholder string.
                this._smsId = "00000000000";
            }
            Dictionary<string, object> allSettings = AppData.StorageAccessor.GetAllSettings();
            if (allSettings.ContainsKey(Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]))
            {
                this._enablePrivate = (bool)allSettings[Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]];
            }
            // Without loaded contacts the title cannot show a contact name yet, so Show is
            // deferred to ContactsSearchCompleted.
            if (AppData.PhoneBookContacts == null)
            {
                this.LoadContactsFromPhoneBook();
            }
            else
            {
                this.Show();
            }
            // The hold handler is a static hook on ContextMenu, so it is reassigned on every
            // arrival at this page.
            ContextMenu.OwnerHoldHandler = new ContextMenu.OnOwnerHoldDelegate(this.OnOwnerHold);
        }

        /// <summary>
        /// Changes are synced and written to file before the cached message and blacklist lists are
        /// dropped, and Clear then resets the per-visit state so the next visit starts fresh.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.SyncBlockedCallAndSMS();
            this.ViewModel.DeleteMessageFromFile();
            this.ViewModel.RawBlockedMessages = null;
            this.ViewModel.BlacklistItems = null;
            this.Clear();
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
            this.HideContextMenu();
        }

        protected override void ContactsSearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            base.ContactsSearchCompleted(sender, e);
            this.Show();
        }

        /// <summary>
        /// The view model loads only once; the list is bound through a VirtualizedDataSource
        /// wrapper over BlockedMessages.
        /// </summary>
        private void BlockedMessagesInThreadPageLoaded(object sender, RoutedEventArgs e)
        {
            if (!this.ViewModel.IsDataLoaded)
            {
                this.ViewModel.LoadData(this._phoneNumber, this._smsId);
                this.ListBoxBlockedThread.ItemsSource = new VirtualizedDataSource<BlockedMessage>(this.ViewModel.BlockedMessages);
            }
        }

        /// <summary>
        /// A single icon button is created with trust as its starting role, plus a menu item that
        /// deletes the whole thread.
        /// </summary>
        private void BuildApplicationBar()
        {
            ApplicationBarIconButton trustButton = TrustButton;
            trustButton.Click += new EventHandler(AppBarButtonClick);
            base.ApplicationBar.Buttons.Add(trustButton);
            ApplicationBarMenuItem applicationBarMenuItem = new ApplicationBarMenuItem()
            {
                Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_MenuItem_DeleteThread
            };
            applicationBarMenuItem.Click += new EventHandler(this.DeleteClick);
            base.ApplicationBar.MenuItems.Add(applicationBarMenuItem);
        }

        /// <summary>
        /// For private numbers the label mirrors the private setting: on shows unblock, off shows
        /// block. Otherwise nothing changes until a newest message exists. If its BlockedBy lacks
        /// "bl", a blacklisted number shows unblock, a whitelisted one shows block and any other
        /// shows trust. If BlockedBy contains "bl", the label is unblock when the number is
        /// blacklisted and block when it is not.
        /// </summary>
        private void UpdateApplicationBar(bool isPrivate = false)
        {
            base.ApplicationBar.IsVisible = true;
            if (isPrivate)
            {
                ApplicationBarIconButton applicationBarIconButton = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                if (this._enablePrivate)
                {
                    applicationBarIconButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_UnBlocked;
                    applicationBarIconButton.IconUri = UnblockButtonUri;
                }
                else
                {
                    applicationBarIconButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Blocked;
                    applicationBarIconButton.IconUri = BlockButtonUri;
                }
            }
            else
            {
                ApplicationBarIconButton applicationBarIconButton = base.ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                if (this._latestBlockedMessage != null)
                {
                    if (!this._latestBlockedMessage.BlockedBy.Contains("bl"))
                    {
                        if (!this.ViewModel.InBlacklist(this._phoneNumber))
                        {
                            if (this._inWhitelist)
                            {
                                applicationBarIconButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Blocked;
                                applicationBarIconButton.IconUri = BlockButtonUri;
                            }
                            else
                            {
                                applicationBarIconButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Trust;
                                applicationBarIconButton.IconUri = TrustButtonUri;
                            }
                        }
                        else
                        {
                            applicationBarIconButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_UnBlocked;
                            applicationBarIconButton.IconUri = UnblockButtonUri;
                        }
                    }
                    else if (!this.ViewModel.InBlacklist(this._phoneNumber))
                    {
                        applicationBarIconButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_Blocked;
                        applicationBarIconButton.IconUri = BlockButtonUri;
                    }
                    else
                    {
                        applicationBarIconButton.Text = Nokia.SpamFilter.UI.Resources.Resources.AppBar_Button_UnBlocked;
                        applicationBarIconButton.IconUri = UnblockButtonUri;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while a context menu is open. It applies the same table as UpdateApplicationBar:
        /// blacklisted numbers are unblocked, numbers neither whitelisted nor "bl"-blocked are
        /// trusted, others are blocked, and private numbers go to the settings prompts. The button
        /// is then relabelled for the new state.
        /// </summary>
        private void AppBarButtonClick(object sender, EventArgs e)
        {
            if (this._contextMenu != null)
            {
                return;
            }
            if (string.IsNullOrEmpty(this._phoneNumber))
            {
                return;
            }
            if (!PhoneNumbersUtils.IsPrivateNumber(this._phoneNumber))
            {
                if (!this.ViewModel.InBlacklist(this._phoneNumber))
                {
                    // With no latest message the button kept its trust label.
                    if (!this._inWhitelist && (this._latestBlockedMessage == null || !this._latestBlockedMessage.BlockedBy.Contains("bl")))
                    {
                        this.TrustNumber();
                    }
                    else
                    {
                        // A full block list returns before the app bar refresh, so the label stays
                        // unchanged.
                        if (this.IsBlockListFull())
                        {
                            return;
                        }
                        this.BlockPhoneNumber();
                    }
                }
                else
                {
                    this.UnblockPhoneNumber();
                }
            }
            else if (!this._enablePrivate)
            {
                this.BlockPrivateNumber();
            }
            else
            {
                this.UnBlockPrivateNumber();
            }
            if (!PhoneNumbersUtils.IsPrivateNumber(this._phoneNumber))
            {
                this.UpdateApplicationBar(false);
                return;
            }
            this.UpdateApplicationBar(true);
        }

        private void DeleteClick(object sender, EventArgs e)
        {
            this.DeleteThread();
        }

        /// <summary>
        /// For a normal number, Show picks the newest raw message whose number matches the page
        /// number through PhoneNumbersUtils.IsSameNumber. Messages with an empty number match only
        /// when the page holds the empty placeholder. The contact name in upper case, or else the
        /// raw number, becomes the title. For a private number it instead looks up the message by
        /// id. Nothing happens when there is no number.
        /// </summary>
        private void Show()
        {
            IList<Message> rawBlockedMessages;
            Message message;
            if (!string.IsNullOrEmpty(this._phoneNumber))
            {
                rawBlockedMessages = this.ViewModel.RawBlockedMessages;
                StatusToStringConverter statusToStringConverter = new StatusToStringConverter();
                if (!PhoneNumbersUtils.IsPrivateNumber(this._phoneNumber))
                {
                    if (rawBlockedMessages != null)
                    {
                        message = (from m in rawBlockedMessages
                                   where (string.IsNullOrEmpty(m.PhoneNumber) ? this._phoneNumber == SpamFilterConstants.EmptyPhoneNumber : PhoneNumbersUtils.IsSameNumber(7, m.PhoneNumber, this._phoneNumber))
                                   orderby m.DateTime descending
                                   select m).FirstOrDefault<Message>();
                        if (message != null)
                        {
                            this._latestBlockedMessage = message;
                            this.TextBlockStatus.Text = (string)statusToStringConverter.Convert(message.BlockedBy, null, null, null);
                        }
                    }
                    this._contact = AppData.GetContact(this._phoneNumber);
                    // The whitelist flag must be set before UpdateApplicationBar below, which
                    // reads it.
                    this._inWhitelist = this.ViewModel.IsNumberInWhitelist(this._phoneNumber);
                    if (this._contact != null)
                    {
                        this.ApplicationTitle.Text = this._contact.Name.ToUpper();
                    }
                    else
                    {
                        this.ApplicationTitle.Text = this._phoneNumber;
                    }
                    this.UpdateApplicationBar(false);
                    return;
                }
                this.ApplicationTitle.Text = this._phoneNumber;
                this.UpdateApplicationBar(true);
                message = (from m in rawBlockedMessages
                           where m.Id.Equals(this._smsId)
                           select m).FirstOrDefault<Message>();
                if (message == null)
                {
                    return;
                }
                this._latestBlockedMessage = message;
                this.TextBlockStatus.Text = (string)statusToStringConverter.Convert(message.BlockedBy, null, null, null);
            }
        }

        /// <summary>
        /// Resets the per-visit fields and drops the view model's whitelist cache.
        /// </summary>
        private void Clear()
        {
            this._tappedBlockedMessage = null;
            this._contact = null;
            this._inWhitelist = false;
            this.ViewModel.WhitelistItems = null;
        }

        /// <summary>
        /// The whitelist flag and the toast happen only when the view model reports success.
        /// </summary>
        private void TrustNumber()
        {
            if (!string.IsNullOrEmpty(this._phoneNumber))
            {
                if (this.ViewModel.TrustPhoneNumber(this._phoneNumber))
                {
                    this._inWhitelist = true;
                    this.ShowToast(Nokia.SpamFilter.UI.Resources.Resources.Notification_Text_Trusted);
                }
            }
        }

        /// <summary>
        /// Clearing the whitelist flag keeps the cached state consistent with the number now being
        /// blacklisted, which makes the next refresh show unblock.
        /// </summary>
        private void BlockPhoneNumber()
        {
            if (!string.IsNullOrEmpty(this._phoneNumber))
            {
                this.ViewModel.BlockNumber(this._phoneNumber);
                this._inWhitelist = false;
                this.ShowToast(Nokia.SpamFilter.UI.Resources.Resources.Notification_Text_Blocked);
            }
        }

        /// <summary>
        /// Private numbers cannot be unblocked here directly and fall through to the settings
        /// prompt.
        /// </summary>
        private void UnblockPhoneNumber()
        {
            if (!string.IsNullOrEmpty(this._phoneNumber))
            {
                if (!PhoneNumbersUtils.IsPrivateNumber(this._phoneNumber))
                {
                    this.ViewModel.UnblockNumber(this._phoneNumber);
                    this.ShowToast(Nokia.SpamFilter.UI.Resources.Resources.Notification_Text_UnblockedFromBlockedList);
                    return;
                }
                this.UnBlockPrivateNumber();
            }
        }

        /// <summary>
        /// Only prompts; the setting itself is changed on the advanced settings page, and
        /// OnNavigatedTo reads it again when the user returns.
        /// </summary>
        private void UnBlockPrivateNumber()
        {
            if (MessageBoxResult.OK == MessageBox.Show(Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_UnblockPrivateNumer_FromBlockedCall, Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_UnblockPrivateNumer_FromBlockedCall, MessageBoxButton.OKCancel))
            {
                base.NavigationService.Navigate(new Uri(ViewPaths.AdvancedSettingPagePath, UriKind.Relative));
            }
        }

        /// <summary>
        /// Same pattern as UnBlockPrivateNumber, with the block-from-history prompt.
        /// </summary>
        private void BlockPrivateNumber()
        {
            if (MessageBoxResult.OK == MessageBox.Show(Nokia.SpamFilter.UI.Resources.Resources.Prompt_Notes_BlockPrivateNumer_FromHistory, Nokia.SpamFilter.UI.Resources.Resources.Prompt_Title_BlockPrivateNumer_FromHistory, MessageBoxButton.OKCancel))
            {
                base.NavigationService.Navigate(new Uri(ViewPaths.AdvancedSettingPagePath, UriKind.Relative));
            }
        }

        /// <summary>
        /// When the last message is deleted, the threads list is told what vanished through static
        /// fields on BlockedThreadsViewModel: the sender number for normal threads, or the message
        /// id for a private one. An empty list then navigates back, and the list is rebound either
        /// way so the removed item disappears.
        /// </summary>
        private void DeleteBlockedMessage()
        {
            if (this._tappedBlockedMessage == null)
            {
                return;
            }
            if (this.ViewModel.BlockedMessages.Count == 1)
            {
                if (!PhoneNumbersUtils.IsPrivateNumber(this._phoneNumber))
                {
                    BlockedThreadsViewModel.RemovedThreadPhoneNumber = this._tappedBlockedMessage.MobileNumber.Number;
                }
                else
                {
                    BlockedThreadsViewModel.RemovedMessageId = this._tappedBlockedMessage.Id;
                }
            }
            this.ViewModel.DeleteBlockedMessage(this._tappedBlockedMessage);
            if (this.ViewModel.BlockedMessages.Count == 0)
            {
                base.NavigationService.GoBack();
            }
            this.ListBoxBlockedThread.ItemsSource = new VirtualizedDataSource<BlockedMessage>(this.ViewModel.BlockedMessages);
        }

        /// <summary>
        /// Records the removed thread number, or the message id for a private thread, in the same
        /// way as DeleteBlockedMessage, then returns to the previous page.
        /// </summary>
        private void DeleteThread()
        {
            if (!string.IsNullOrEmpty(this._phoneNumber))
            {
                this.ViewModel.DeleteThread(this._phoneNumber);
                if (!PhoneNumbersUtils.IsPrivateNumber(this._phoneNumber))
                {
                    BlockedThreadsViewModel.RemovedThreadPhoneNumber = this._phoneNumber;
                }
                else
                {
                    BlockedThreadsViewModel.RemovedMessageId = this._smsId;
                }
                base.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Imports the held message's text into the system SMS store with this page's number as
        /// sender and the original blocked time. The local copy is deleted only after the import
        /// completes. Nothing happens when the message has no text.
        /// </summary>
        private async void ExportMessage()
        {
            if (string.IsNullOrEmpty(this._phoneNumber))
            {
                return;
            }
            List<string> recipients = new List<string>();
            recipients.Add("10000000000");
            ReadOnlyCollection<string> recipientList = new ReadOnlyCollection<string>(recipients);
            if (this._tappedBlockedMessage.Text != null)
            {
                await MessagePartnerProvisioningManager.ImportSmsToSystemAsync(true, true, this._tappedBlockedMessage.Text, this._phoneNumber, recipientList, new DateTimeOffset(this._tappedBlockedMessage.BlockedDateTime));
                this.ShowToast(Nokia.SpamFilter.UI.Resources.Resources.Notification_Text_Moved);
                this.DeleteBlockedMessage();
            }
        }

        /// <summary>
        /// A hold may originate on the item's StackPanel or directly on its TextBlock; either way
        /// the TextBlock's data context becomes the tapped message, and the StackPanel two levels
        /// up is handed to ContextMenu as the held element.
        /// </summary>
        private void BlockedMessageItemHold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            TextBlock textBlock = null;
            if (e.OriginalSource is StackPanel)
            {
                textBlock = AppData.FindFirstElementInVisualTree<TextBlock>(e.OriginalSource as StackPanel);
            }
            if (e.OriginalSource is TextBlock)
            {
                textBlock = e.OriginalSource as TextBlock;
            }
            if (textBlock != null)
            {
                StackPanel parent = textBlock.Parent as StackPanel;
                if (parent != null)
                {
                    ContextMenu.OnHoldUIElement = parent.Parent as StackPanel;
                }
                BlockedMessage dataContext = textBlock.DataContext as BlockedMessage;
                if (dataContext != null)
                {
                    this._tappedBlockedMessage = dataContext;
                }
            }
        }

        /// <summary>
        /// Holds whose source is a Border are marked handled.
        /// </summary>
        private void OnOwnerHold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (e.OriginalSource as Border != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Storing the open menu makes AppBarButtonClick ignore clicks, and page hit testing is
        /// disabled until ContextMenuClosed restores both.
        /// </summary>
        private void ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = sender as ContextMenu;
            if (contextMenu != null)
            {
                this._contextMenu = contextMenu;
            }
            base.IsHitTestVisible = false;
        }

        private void ContextMenuClosed(object sender, RoutedEventArgs e)
        {
            this._contextMenu = null;
            base.IsHitTestVisible = true;
        }

        private void DeleteMenuItemTap(object sender, RoutedEventArgs e)
        {
            this.DeleteBlockedMessage();
        }

        /// <summary>
        /// Export needs a held message, because ExportMessage reads its text and time without a
        /// null check.
        /// </summary>
        private void MoveToMsgMenuItemTap(object sender, RoutedEventArgs e)
        {
            if (this._tappedBlockedMessage != null)
            {
                this.ExportMessage();
            }
        }

        /// <summary>
        /// Opens the profile page only for real numbers when the ThreadView feature is supported.
        /// The number is URI-escaped, and the query also carries the origin key with the
        /// BlockMsgList value, as path?numberKey=escapedNumber&amp;originKey=integer.
        /// </summary>
        private void ApplicationTitleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (!this._phoneNumber.Equals(SpamFilterConstants.PrivateNumber, StringComparison.OrdinalIgnoreCase) && !this._phoneNumber.Equals(SpamFilterConstants.UnknownNumber, StringComparison.OrdinalIgnoreCase) && SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.ThreadView))
            {
                base.NavigationService.Navigate(new Uri(string.Format("{0}?{1}={2}&{3}={4}", new object[] { ViewPaths.ProfilePagePath, ProfilePage.ParamPhoneNumber, Uri.EscapeDataString(this._phoneNumber), SpamFilterConstants.FromWhereToProfileKey, (int)SpamFilterConstants.FromWhereToProfile.BlockMsgList }), UriKind.Relative));
            }
        }
    }
}
