using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI.Models;

namespace Nokia.SpamFilter.UI.ViewModels
{
    /// <summary>
    /// One number's profile: its contact name and address-book form, and the block, unblock, trust
    /// and allow-list actions on it. Each action is written to storage and the service at once,
    /// and the changed number is left for the list page to pick up on its return.
    /// </summary>
    public class ProfileViewModel : INotifyPropertyChanged
    {
        private string _phoneNumberString;
        private string _contactName;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsDataLoaded { get; private set; }

        /// <summary>
        /// The number as passed to LoadData; the actions use it.
        /// </summary>
        public PhoneNumber PhoneNumber { get; private set; }

        /// <summary>
        /// The number as the address book writes it, or as passed when no contact has it.
        /// </summary>
        public string PhoneNumberString
        {
            get { return _phoneNumberString; }
            private set
            {
                _phoneNumberString = value;
                NotifyPropertyChanged("PhoneNumberString");
            }
        }

        public string ContactName
        {
            get { return _contactName; }
            private set
            {
                _contactName = value;
                NotifyPropertyChanged("ContactName");
            }
        }

        public void LoadData(string number)
        {
            PhoneNumber = new PhoneNumber { Number = number };
            if (SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.CallerLocation))
            {
                PhoneNumber.Location = AppData.GetLocation(number);
            }
            NotifyPropertyChanged("PhoneNumber");
            Contact contact = AppData.PhoneBookContacts == null ? null : AppData.GetContact(number);
            if (contact != null)
            {
                ContactName = contact.Name;
                PhoneNumberString = AppData.GetNumberInPhoneBook(contact, number);
            }
            else
            {
                ContactName = null;
                PhoneNumberString = number;
            }
            IsDataLoaded = true;
        }

        /// <summary>
        /// Date and time of the newest blocked message in the number's thread, or "" when there is
        /// none. The placeholder "00000000000" stands for messages without a number.
        /// </summary>
        public string GetThreadDatetime(string number)
        {
            IList<Message> messages = AppData.RawBlockedMessages;
            if (messages == null || string.IsNullOrEmpty(number))
            {
                return string.Empty;
            }

            Message latest = messages.Where(m => string.IsNullOrEmpty(m.PhoneNumber) ? number == SpamFilterConstants.EmptyPhoneNumber : PhoneNumbersUtils.IsSameNumber(7, m.PhoneNumber, number))
                                     .OrderByDescending(m => m.DateTime).FirstOrDefault();
            if (latest == null)
            {
                return string.Empty;
            }

            try
            {
                DateTime blocked = new DateTime(Convert.ToInt64(latest.DateTime), DateTimeKind.Utc).ToLocalTime();
                return new BlockedMessage { BlockedDateTime = blocked }.DisplayBlockedDateTimeString;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Removes every stored form of the number from the block list, telling the service each
        /// one, as the blocked-list view models do.
        /// </summary>
        public void UnblockNumber()
        {
            IList<BlacklistItem> blacklist = AppData.RawBlacklist;
            if (blacklist == null)
            {
                return;
            }

            List<BlacklistItem> removed = blacklist.Where(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, PhoneNumber.Number)).ToList();
            if (removed.Count > 0)
            {
                AppData.StorageAccessor.RemoveBlacklist(removed);
                foreach (BlacklistItem item in removed)
                {
                    AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, false, PhoneNumbersUtils.RemovePhoneNumberSymbol(item.PhoneNumber));
                }
            }
            BlacklistViewModel.RemovedBlacklistPhoneNumber = PhoneNumber.Number;
        }

        /// <summary>
        /// Removes every stored form of the number from the allowed list and tells the service.
        /// </summary>
        public void RemoveFromAllowlist()
        {
            IList<AllowListItem> allowlist = AppData.RawAllowlist;
            if (allowlist == null)
            {
                return;
            }

            List<AllowListItem> removed = allowlist.Where(a => PhoneNumbersUtils.IsSameNumber(a.PhoneNumber, PhoneNumber.Number)).ToList();
            if (removed.Count > 0)
            {
                AppData.StorageAccessor.RemoveAllowlist(removed);
                AppData.RpcClient.NotifyAllowlistChanged(false, AppData.BuildPhoneNumberString(PhoneNumbersUtils.RemovePhoneNumbersSymbol(removed.Select(a => a.PhoneNumber).ToList())));
            }
            AllowedListViewModel.RemovedAllowedlistPhoneNumber = PhoneNumber.Number;
        }

        /// <summary>
        /// Adds the number to the block list; once the service accepts it, a trusted number is
        /// taken off the trusted list, so it is never on both.
        /// </summary>
        public void BlockNumber()
        {
            BlacklistItem item = PhoneNumber.ConvertToBlacklistItem();
            if (string.IsNullOrEmpty(item.PhoneNumber))
            {
                return;
            }

            AppData.StorageAccessor.AddBlacklist(new List<BlacklistItem> { item });
            if (AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, true, PhoneNumbersUtils.RemovePhoneNumberSymbol(item.PhoneNumber)) && AppData.InWhitelist(item.PhoneNumber))
            {
                AppData.StorageAccessor.RemoveWhitelist(new List<WhitelistItem> { PhoneNumber.ConvertToWhitelistItem() });
                AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, false, PhoneNumbersUtils.RemovePhoneNumberSymbol(item.PhoneNumber));
            }
        }

        /// <summary>
        /// Adds the number to the trusted list. False when there is no number, storage refuses it,
        /// or the service does; in the last case the stored entry is taken back.
        /// </summary>
        public bool TrustPhoneNumber()
        {
            WhitelistItem item = PhoneNumber.ConvertToWhitelistItem();
            if (string.IsNullOrEmpty(item.PhoneNumber))
            {
                return false;
            }

            List<WhitelistItem> items = new List<WhitelistItem> { item };
            if (!AppData.StorageAccessor.AddWhitelist(items))
            {
                return false;
            }
            if (!AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, true, PhoneNumbersUtils.RemovePhoneNumberSymbol(item.PhoneNumber)))
            {
                AppData.StorageAccessor.RemoveWhitelist(items);
                return false;
            }
            return true;
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
