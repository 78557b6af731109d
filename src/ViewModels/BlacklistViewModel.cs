namespace Nokia.SpamFilter.UI.ViewModels
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Nokia.SpamFilter.DataAccess;
    using Nokia.SpamFilter.UI;
    using Nokia.SpamFilter.UI.Models;
    using Nokia.SpamFilter.UI.Resources;

    #endregion

    /// <summary>
    /// View model for the blocked numbers page. Entries whose number matches an address-book
    /// contact show the contact name. Removals go to RemovedBlacklistItems and are written to
    /// storage only by RemoveBlacklistFromFile.
    /// </summary>
    public class BlacklistViewModel : INotifyPropertyChanged
    {
        public BlacklistViewModel()
        {
            this.BlacklistNumbers = new ObservableCollection<BlacklistNumber>();
            this.RemovedBlacklistItems = new List<BlacklistItem>();
            this._app = Application.Current as App;
        }

        public static string RemovedBlacklistPhoneNumber { get; set; }

        public static IList<string> RemovedBlacklistPhoneNumbers { get; set; }

        public static string AddedBlacklistPhoneNumber { get; set; }

        public static IList<string> AddedBlacklistPhoneNumbers { get; set; }

        public static string SaveAsContactPhoneNumber { get; set; }

        public string CountTips
        {
            get
            {
                return countTips;
            }

            set
            {
                countTips = value;
                NotifyPropertyChanged("CountTips");
            }
        }

        public string CountTipText(string count)
        {
            // The limit 1000 is fixed here and also set separately as ViewModelBase.MaxListItem,
            // so changing one does not change the other.
            return string.Format(Resources.BlacklistPage_ListCount, new object[] { count, SpamFilterConstants.MaximumBlacklistItem});
        }
        /// <summary>
        /// Only sets the count text. BlacklistNumbers and RemovedBlacklistItems stay null, so the
        /// list methods need an instance from the parameterless constructor.
        /// </summary>
        public BlacklistViewModel(string count)
        {
            this.countTips = count;
        }

        /// <summary>
        /// Gets blacklist number collection.
        /// </summary>
        public ObservableCollection<BlacklistNumber> BlacklistNumbers { get; private set; }

        /// <summary>
        /// Gets or sets removed blacklist item collection.
        /// </summary>
        public IList<BlacklistItem> RemovedBlacklistItems { get; set; }

        /// <summary>
        /// Gets a value indicating whether the blacklist page and view model data is loaded.
        /// </summary>
        public bool IsDataLoaded { get; private set; }
        /// <summary>
        /// Gets or sets a value indicating whether the blacklist page and view model can select or not.
        /// </summary>
        public bool IsSelectionEnable { get; set; }

        /// <summary>
        /// Gets raw blacklist model.
        /// </summary>
        public IList<BlacklistItem> RawBlacklist
        {
            get
            {
                // The first list read is kept. If AppData.RawBlacklist later returns a different
                // list, this instance still uses the first one.
                if (this._rawBlacklist == null)
                {
                    this._rawBlacklist = AppData.RawBlacklist;
                }

                return this._rawBlacklist;
            }
        }

        /// <summary>
        /// LoadBlacklist appends without clearing, so a second call duplicates every entry; callers
        /// can check IsDataLoaded first.
        /// </summary>
        public void LoadData()
        {
            this.LoadBlacklist();
            this.IsDataLoaded = true;
        }

        #region Method

        /// <summary>
        /// Method to add blacklist data to the top of the collection.
        /// </summary>
        /// <param name="number">phone number</param>
        public void AddBlacklistNumber(string number)
        {
            Contact contact = AppData.GetContact(number);
            if (contact != null)
            {
                // Inserting at index 0 puts the newest entry first. The number stays as passed,
                // while LoadBlacklist shows the address-book form.
                this.BlacklistNumbers.Insert(0, new BlacklistNumber { Number = number, ContactName = contact.Name, NumberVisibility = Visibility.Visible });
            }
            else
            {
                this.BlacklistNumbers.Insert(0, new BlacklistNumber { Number = number, NumberVisibility = Visibility.Collapsed });
            }
        }

        /// <summary>
        /// Method to remove the specified blacklist data from the BlacklistNumbers.
        /// </summary>
        /// <param name="number">Blacklist phone number</param>
        public void RemoveBlacklistNumber(string number)
        {
            // Matching uses IsSameNumber rather than string equality, so different formats of one
            // number match. Only the first match is removed.
            var numberToRemove = this.BlacklistNumbers.FirstOrDefault(bn => PhoneNumbersUtils.IsSameNumber(bn.Number, number));
            if (numberToRemove != null)
            {
                this.BlacklistNumbers.Remove(numberToRemove);
            }
        }

        /// <summary>
        /// Method to remove the specified blacklist data from the BlacklistNumbers.
        /// </summary>
        /// <param name="phoneNumbers">Blacklist phone numbers</param>
        public void RemoveBlacklistNumbers(IList<string> phoneNumbers)
        {
            // The list must not be null. Each entry removes at most one displayed item.
            foreach (string phoneNum in phoneNumbers)
            {
                RemoveBlacklistNumber(phoneNum);
            }
        }

        /// <summary>
        /// Method to update phone number to display Name.
        /// </summary>
        /// <param name="number">phone number</param>
        public void UpdateBlacklistNumber(string number)
        {
            var numberToUpdate = this.BlacklistNumbers.FirstOrDefault(bn => PhoneNumbersUtils.IsSameNumber(bn.Number, number));
            if (numberToUpdate != null)
            {
                // The index is taken before the insert. The replacement goes in at that index and
                // pushes the old item to index + 1, where it is then removed, so the position is
                // kept.
                int index = this.BlacklistNumbers.IndexOf(numberToUpdate);

                Contact contact = AppData.GetContact(number);
                BlacklistNumber newBlacklistNumber;
                if (contact != null)
                {
                    // Shows the number as stored in the address book, not the passed form.
                    newBlacklistNumber = new BlacklistNumber { Number = AppData.GetNumberInPhoneBook(contact, numberToUpdate.Number), ContactName = contact.Name, NumberVisibility = Visibility.Visible };
                }
                else
                {
                    newBlacklistNumber = new BlacklistNumber { Number = number, NumberVisibility = Visibility.Collapsed };
                }

                this.BlacklistNumbers.Insert(index, newBlacklistNumber);
                this.BlacklistNumbers.Remove(numberToUpdate);
            }
        }

        /// <summary>
        /// Method to remove the removed blacklist items from storage.
        /// </summary>
        public void RemoveBlacklistFromFile()
        {
            // Numbers are rewritten in place through RemovePhoneNumberSymbol before the storage
            // call. Clearing afterwards means each save writes only removals since the last save.
            // If RemoveBlacklist throws, the list is not cleared but its numbers are already
            // rewritten.
            if(RemovedBlacklistItems != null && RemovedBlacklistItems.Count() > 0)
            {
                for (int i = 0; i < RemovedBlacklistItems.Count; i++)
                {
                    RemovedBlacklistItems[i].PhoneNumber = PhoneNumbersUtils.RemovePhoneNumberSymbol(RemovedBlacklistItems[i].PhoneNumber);
                }
                AppData.StorageAccessor.RemoveBlacklist(this.RemovedBlacklistItems);
                this.RemovedBlacklistItems.Clear();
            }
        }

        /// <summary>
        /// Remove from blacklist number.
        /// </summary>
        /// <param name="blacklistNumber">
        /// The blacklist Number.
        /// </param>
        public void RemoveFromBlacklist(BlacklistNumber blacklistNumber)
        {
            // Contains uses the item's equality, so only entries present in the collection are
            // removed. The background service is told at once, but storage changes only on
            // RemoveBlacklistFromFile.
            if (blacklistNumber != null && this.BlacklistNumbers.Contains(blacklistNumber))
            {
                this.RemovedBlacklistItems.Add(new BlacklistItem { PhoneNumber = blacklistNumber.Number });
                this.BlacklistNumbers.Remove(blacklistNumber);
                AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, false, PhoneNumbersUtils.RemovePhoneNumberSymbol(blacklistNumber.Number));
            }
        }

        /// <summary>
        /// Null or empty input does nothing. Otherwise exactly one notification is sent for the
        /// whole batch, even when no item was in the collection and the number list is empty.
        /// </summary>
        public void RemoveBlockNumbers(IList<BlacklistNumber> numbers)
        {
            if(numbers != null && numbers.Count > 0)
            {
                List<string> numberList = new List<string>();
                foreach (BlacklistNumber model in numbers)
                {
                    if (this.BlacklistNumbers.Contains(model))
                    {
                        // The notified form is normalized and then rewritten. The stored item
                        // keeps the displayed number until RemoveBlacklistFromFile rewrites it.
                        numberList.Add(AppData.NormalizePhoneNumber(model.Number));
                        this.RemovedBlacklistItems.Add(new BlacklistItem { PhoneNumber = model.Number });
                        this.BlacklistNumbers.Remove(model);
                    }
                }

                AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, false, AppData.BuildPhoneNumberString(PhoneNumbersUtils.RemovePhoneNumbersSymbol(numberList)));
            }
        }

        #endregion

        /// <summary>
        /// The load blacklist.
        /// </summary>
        private void LoadBlacklist()
        {
            // A null raw list leaves the collection empty.
            if (this.RawBlacklist != null)
            {
                foreach (var item in this.RawBlacklist)
                {
                    Contact contact = AppData.GetContact(item.PhoneNumber);
                    if (contact != null)
                    {
                        this.BlacklistNumbers.Add(new BlacklistNumber { Number = AppData.GetNumberInPhoneBook(contact, item.PhoneNumber), ContactName = contact.Name, NumberVisibility = Visibility.Visible });
                    }
                    else
                    {
                        this.BlacklistNumbers.Add(new BlacklistNumber { Number = item.PhoneNumber, NumberVisibility = Visibility.Collapsed });
                    }
                }
            }
        }

        /// <summary>
        /// The notify property changed.
        /// </summary>
        /// <param name="propertyName">
        /// The property Name.
        /// </param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region fields

        private App _app;
        private string countTips;
        private IList<BlacklistItem> _rawBlacklist;

        #endregion fields

        #region event

        /// <summary>
        /// The property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
