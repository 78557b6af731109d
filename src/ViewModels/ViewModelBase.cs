/*
 * Shared base for view models that let the user pick phone-book numbers to add to a list. The
 * blacklist, allowlist and whitelist are read lazily from AppData and cached, and assigning
 * anything to their properties drops the cache so the next read reloads. GetContact walks the
 * phone book, fills Source and AllowListSelectAllList, and counts the numbers that are in neither
 * the allowlist nor the blacklist. NumbersList holds the current selection, which the lookup
 * helpers check. Subclasses supply membership in another list, the list size, the add operation
 * and the dialog texts.
 */
namespace Nokia.SpamFilter.UI.ViewModels
{
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Linq;
    using Nokia.SpamFilter.UI.Models;
    using Nokia.SpamFilter.DataAccess;
    using Nokia.SpamFilter.RpcClientPrt;

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region property
        public int MaxListItem = 1000;
        public int CheckBoxCount = 0;
        public int NumberListCountChanged = 0;
        /// <summary>
        /// Incremented by GetContact once for each distinct number that IsNumberCanAdd accepts;
        /// GetContact does not reset it, so repeated calls keep adding to it.
        /// </summary>
        public int AllContactListCount = 0;
        /// <summary>
        /// Set only by GetContact, and only when the phone book holds exactly one contact.
        /// </summary>
        public bool IsContactNumberInBlacklist = false;

        /// <summary>
        /// Every kept phone-book number from the latest GetContact call, in phone-book order;
        /// GetContact replaces it at the start of each call.
        /// </summary>
        public List<NumbersListINfo> AllowListSelectAllList = new List<NumbersListINfo>();

        /// <summary>
        /// Contacts with at least one kept number; GetContact appends to it without clearing it
        /// first.
        /// </summary>
        public List<ContactInfo> Source = new List<ContactInfo>();
        #endregion

        protected ViewModelBase()
        {
        }

        /// <summary>
        /// These are implemented per list page; the base class does not call any of them itself.
        /// </summary>
        public abstract bool IsNumberInOtherList(string number);

        public abstract int GetlistAmount();

        public abstract void AddNumbersToList(List<NumbersListINfo> numbers);

        public abstract string ContactAlreadyInBOrAListTitle();

        public abstract string ContactAlreadyInBOrAListNotes();

        public abstract string ContactOneNumberInBOrAListTitle();

        public abstract string ContactOneNumberInBOrAListNotes();

        public abstract string ContactSomeNumberInBOrAListTitle();

        public abstract string ContactSomeNumberInBOrAListNotes();

        public abstract string BOrAListAddedOneMoreThanMaxTitle();

        public abstract string BOrAListAddedOneMoreThanMaxNotes();

        #region EventHandler
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Filed
        /// <summary>
        /// Current selection, compared by exact string equality, unlike the stored lists, which are
        /// matched with PhoneNumbersUtils.IsSameNumber.
        /// </summary>
        public List<NumbersListINfo> NumbersList = new List<NumbersListINfo>();

        private IList<BlacklistItem> _blacklistItems;

        private IList<AllowListItem> _allowlistItems;

        private IList<WhitelistItem> _whitelistItems;

        private List<PhoneBookListKeyGroup<ContactInfo>> dataSource;
        #endregion

        #region Properties
        public IList<BlacklistItem> BlacklistItems
        {
            get
            {
                if (this._blacklistItems == null)
                {
                    this._blacklistItems = AppData.RawBlacklist;
                }

                return this._blacklistItems;
            }

            // The assigned value is ignored: any assignment clears the cache so the next get
            // re-reads AppData.RawBlacklist.
            set
            {
                this._blacklistItems = null;
            }
        }

        public IList<AllowListItem> AllowlistItems
        {
            get
            {
                if (this._allowlistItems == null)
                {
                    this._allowlistItems = AppData.RawAllowlist;
                }

                return this._allowlistItems;
            }

            // As with BlacklistItems, assigning only forces a reload from AppData.RawAllowlist on
            // the next get.
            set
            {
                this._allowlistItems = null;
            }
        }

        public IList<WhitelistItem> WhitelistItems
        {
            get
            {
                if (this._whitelistItems == null)
                {
                    this._whitelistItems = AppData.RawWhitelist;
                }

                return this._whitelistItems;
            }

            // Assigning only forces a reload from AppData.RawWhitelist on the next get.
            set
            {
                this._whitelistItems = null;
            }
        }
        #endregion

        /// <summary>
        /// Builds contact entries from AppData.PhoneBookContacts, skipping numbers of three
        /// characters or fewer and contacts left with none. Id is the contact's position among kept
        /// contacts: for contacts A (only short numbers), B and C, B gets "0" and C gets "1".
        /// </summary>
        public List<ContactInfo> GetContact()
        {
            int index = 0;
            this.AllowListSelectAllList = new List<NumbersListINfo>();
            foreach (Contact contact in AppData.PhoneBookContacts)
            {
                var contactInfo = new ContactInfo() { FirstName = contact.DisplayName, Id = index.ToString() };
                contactInfo.PhoneNumber = new List<string>();
                foreach (PhoneNumber numberItem in contact.PhoneNumbers)
                {
                    if (numberItem.Number.Length > 3)
                    {
                        contactInfo.PhoneNumber.Add(numberItem.Number);
                        NumbersListINfo numberInfo = new NumbersListINfo(){ PhoneNumber = numberItem.Number, Id = index.ToString()};
                        // Checked before the Add below, so a number shared by two contacts is
                        // counted only once in AllContactListCount.
                        if(IsNumberCanAdd(numberItem.Number) && !IsNumberInSelectAllList(numberItem.Number))
                        {
                            AllContactListCount++;
                        }
                        AllowListSelectAllList.Add(numberInfo);
                        // With a single contact, the flag is true only when that contact has
                        // exactly one number and it is blacklisted; it is recomputed for each kept
                        // number with the same result.
                        if (AppData.PhoneBookContacts.Count == 1)
                        {
                            if (contact.PhoneNumbers.Count == 1 && this.IsNumberInBlacklist(contact.PhoneNumbers[0].Number))
                            {
                                this.IsContactNumberInBlacklist = true;
                            }
                            else
                            {
                                this.IsContactNumberInBlacklist = false;
                            }
                        }
                    }
                }

                if(contactInfo.PhoneNumber.Count> 0)
                {
                    this.Source.Add(contactInfo);
                    index++;
                }
            }

            return this.Source;
        }
        
        public List<PhoneBookListKeyGroup<ContactInfo>> DataSource
        {
            get
            {
                return this.dataSource;
            }

            set
            {
                this.dataSource = value;
                this.NotifyPropertyChanged("DataSource");
            }
        }

        public bool IsNumberInBlacklist(string number)
        {
            // A null stored list is treated as not containing the number.
            if (this.BlacklistItems == null)
            {
                return false;
            }

            return this.BlacklistItems.Any(w =>PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
        }

        public bool IsNumberInAllowlist(string number)
        {
            if (this.AllowlistItems == null)
            {
                return false;
            }

            return this.AllowlistItems.Any(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
        }

        public bool IsNumberInWhitelist(string number)
        {
            if (this.WhitelistItems == null)
            {
                return false;
            }

            return this.WhitelistItems.Any(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
        }

        public bool IsNumberInNumbersList(string number)
        {
            for (int i = 0; i < this.NumbersList.Count; i++)
            {
                if (this.NumbersList[i].PhoneNumber == number)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsNumberInSelectAllList(string number)
        {
            for (int i = 0; i < this.AllowListSelectAllList.Count; i++)
            {
                if (this.AllowListSelectAllList[i].PhoneNumber == number)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the number is already selected under a different contact Id; with {"5551234",
        /// "2"} selected, ("5551234", "0") gives true and ("5551234", "2") gives false.
        /// </summary>
        public bool IsRemoveFromNumbersList(string number, string id)
        {
            for (int i = 0; i < this.NumbersList.Count; i++)
            {
                if (this.NumbersList[i].PhoneNumber == number && this.NumbersList[i].Id != id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A number can be added only when it is in neither the allowlist nor the blacklist; the
        /// whitelist is not consulted here.
        /// </summary>
        public bool IsNumberCanAdd(string number)
        {
            if (!this.IsNumberInAllowlist(number))
            {
                if (!this.IsNumberInBlacklist(number))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
