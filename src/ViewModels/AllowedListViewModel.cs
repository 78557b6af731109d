/*
 * Holds the allowed-list numbers shown on a page and tracks the user's edits to them. LoadData
 * fills AllowedlistNumbers from AppData.RawAllowlist, resolving each number against contacts, and
 * then points AllowedlistNumbersViewSource at that collection. A removal takes the item off the
 * collection, queues an AllowListItem in RemovedAllowedlistItems and notifies through
 * AppData.RpcClient. RemoveAllowedlistFromFile later strips symbols from the queued numbers,
 * writes the removals to storage and empties the queue. SearchResults copies what the view
 * source's view exposes, kept current once BindSearchResultsWithCollection subscribes to that
 * view.
 */
namespace Nokia.SpamFilter.UI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Nokia.SpamFilter.DataAccess;
    using Nokia.SpamFilter.UI.Models;
    using System.Windows;
    using System.Collections.Specialized;
    using System.Windows.Data;

    public class AllowedListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Event raised when a property is changed on a component.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Static, like the three properties below, so the value is shared by every instance rather
        /// than held per view model.
        /// </summary>
        public static string RemovedAllowedlistPhoneNumber
        {
            get;
            set;
        }

        public static IList<string> RemovedAllowedlistPhoneNumbers
        {
            get;
            set;
        }

        /// <summary>
        /// The phone numbers to be added.
        /// </summary>
        public static IList<string> AddedAllowedlistPhoneNumbers
        {
            get;
            set;
        }

        /// <summary>
        /// The phone number to be saved as contact.
        /// </summary>
        public static string SaveAsContactPhoneNumber
        {
            get;
            set;
        }
        /// <summary>
        /// The string constructor assigns this field directly, so no CountTips change notification
        /// fires at construction.
        /// </summary>
        private string countTips;
        public string CountTips
        {
            get
            {
                return this.countTips;
            }
            set
            {
                this.countTips = value;
                this.NotifyPropertyChanged("CountTips");
            }
        }



        /// <summary>
        /// Initializes a new instance of the AllowedListViewModel class.
        /// </summary>
        public AllowedListViewModel()
        {
            this.AllowedlistNumbers = new ObservableCollection<AllowedListNumber>();
            this.SearchResults = new ObservableCollection<AllowedListNumber>();
            this.AllowedlistNumbersViewSource = new CollectionViewSource();
            this.RemovedAllowedlistItems = new List<AllowListItem>();
            
        }

        public string CountTipText(string count)
        {
            return "";
        }

        /// <summary>
        /// Chains to the parameterless constructor so the collections and view source exist before
        /// countTips is set.
        /// </summary>
        public AllowedListViewModel(string count) : this()
        {
            this.countTips = count;
        }


        public ObservableCollection<AllowedListNumber> AllowedlistNumbers
        {
            get;
            private set;
        }

        public ObservableCollection<AllowedListNumber> SearchResults
        {
            get;
            private set;
        }

        public IList<AllowListItem> RemovedAllowedlistItems
        {
            get;
            set;
        }
        public bool IsDataLoaded
        {
            get;
            private set;
        }

        public bool IsSelectionEnable
        {
            get;
            set;
        }

        public CollectionViewSource AllowedlistNumbersViewSource
        {
            get;
            private set;
        }

        private IList<AllowListItem> _rawAllowedlist;

        /// <summary>
        /// Reads AppData.RawAllowlist on first access and caches it; a null result is not cached,
        /// so it is read again on the next access.
        /// </summary>
        public IList<AllowListItem> RawAllowedlist
        {
            get
            {
                if (null == _rawAllowedlist)
                {
                    _rawAllowedlist = AppData.RawAllowlist;
                }
                return _rawAllowedlist;
            }
        }

        /// <summary>
        /// IsDataLoaded becomes true only after LoadAllowedlist has filled the collection and set
        /// the view source.
        /// </summary>
        public void LoadData()
        {
            this.LoadAllowedlist();
            this.IsDataLoaded = true;
        }

        /// <summary>
        /// Inserts at index 0 so the newest entry comes first. NumberVisibility is Visible only
        /// when a contact matches; otherwise it is Collapsed and ContactName stays unset. Nothing
        /// is written to storage here.
        /// </summary>
        public void AddAllowedlistNumber(string number)
        {

            Models.Contact contact = AppData.GetContact(number);
            if (null != contact)
            {
                this.AllowedlistNumbers.Insert(0, new AllowedListNumber() { Number = number, ContactName = contact.Name, NumberVisibility=Visibility.Visible });
            }
            else
            {
                
                this.AllowedlistNumbers.Insert(0, new AllowedListNumber() { Number = number, NumberVisibility = Visibility.Collapsed });

            }
        }

        /// <summary>
        /// Matches with PhoneNumbersUtils.IsSameNumber instead of string equality; only the first
        /// match is removed, and nothing is queued or sent over RPC.
        /// </summary>
        public void RemoveAllowedlistNumber(string number)
        {
            Models.AllowedListNumber allowedListNumber = AllowedlistNumbers.FirstOrDefault(bn => PhoneNumbersUtils.IsSameNumber(bn.Number, number));
            if (null != allowedListNumber)
            {
                this.AllowedlistNumbers.Remove(allowedListNumber);
            }
        }
        /// <summary>
        /// Rebuilds the matched entry in place. For example, with the old entry at index 3,
        /// inserting at 3 pushes it to 4, and removing it leaves the new entry at 3. With a
        /// contact, the number comes from GetNumberInPhoneBook using the stored number; without
        /// one, the passed number is used.
        /// </summary>
        public void UpdateAllowedlistNumber(string number)
        {
            Models.AllowedListNumber allowedListNumber = AllowedlistNumbers.FirstOrDefault(bn => PhoneNumbersUtils.IsSameNumber(bn.Number, number));
            if (null != allowedListNumber)
            {
                int index = AllowedlistNumbers.IndexOf(allowedListNumber);
                Models.Contact contact = AppData.GetContact(number);
                Nokia.SpamFilter.UI.Models.AllowedListNumber newAllowedListNumber;
                if (null != contact)
                {
                    newAllowedListNumber = new Models.AllowedListNumber() { Number = AppData.GetNumberInPhoneBook(contact, allowedListNumber.Number), ContactName = contact.Name, NumberVisibility = Visibility.Visible };
                    
                }
                else
                {
                    newAllowedListNumber = new Models.AllowedListNumber() { Number = number, NumberVisibility = Visibility.Collapsed };
                }
                AllowedlistNumbers.Insert(index, newAllowedListNumber);
                this.AllowedlistNumbers.Remove(allowedListNumber);   
            }
        }

        /// <summary>
        /// Rewrites each queued PhoneNumber in place with RemovePhoneNumberSymbol before handing
        /// the list to storage. The list is cleared afterwards, so a second call does nothing until
        /// more removals are queued.
        /// </summary>
        public void RemoveAllowedlistFromFile()
        {
            if (RemovedAllowedlistItems != null && RemovedAllowedlistItems.Count() > 0)
            {
                for (int i = 0; i < RemovedAllowedlistItems.Count; i++)
                {
                    RemovedAllowedlistItems[i].PhoneNumber = PhoneNumbersUtils.RemovePhoneNumberSymbol(RemovedAllowedlistItems[i].PhoneNumber);
                }
                AppData.StorageAccessor.RemoveAllowlist(RemovedAllowedlistItems);
                RemovedAllowedlistItems.Clear();
            }
        }

        /// <summary>
        /// Only items still present in AllowedlistNumbers are handled; others are skipped. Storage
        /// is queued with the raw displayed number, while the RPC notification gets normalized,
        /// symbol-stripped numbers joined into one string and sent in a single call after the loop.
        /// </summary>
        public void RemoveAllowedListNumbers(IList<AllowedListNumber> numbers)
        {
            if (numbers != null && numbers.Count > 0)
            {
                List<string> allowedPhonenumbers = new List<string>();
                foreach (Models.AllowedListNumber number in numbers)
                {
                    if (this.AllowedlistNumbers.Contains(number))
                    {
                        allowedPhonenumbers.Add(AppData.NormalizePhoneNumber(number.Number));
                        this.RemovedAllowedlistItems.Add(new AllowListItem()
                        {
                            PhoneNumber = number.Number
                        });
                        this.AllowedlistNumbers.Remove(number);
                    }
                }
                AppData.RpcClient.NotifyAllowlistChanged(false, AppData.BuildPhoneNumberString(PhoneNumbersUtils.RemovePhoneNumbersSymbol(allowedPhonenumbers)));
            }
        }

        /// <summary>
        /// Queues the item for storage, removes it, notifies with the symbol-stripped number and
        /// then rebuilds SearchResults directly through View_CollectionChanged.
        /// </summary>
        public void RemoveFromAllowedlist(AllowedListNumber allowedlistNumber)
        {
            if (allowedlistNumber != null && this.AllowedlistNumbers.Contains(allowedlistNumber))
            {
                this.RemovedAllowedlistItems.Add(new AllowListItem() { PhoneNumber = allowedlistNumber.Number });
                this.AllowedlistNumbers.Remove(allowedlistNumber);
                AppData.RpcClient.NotifyAllowlistChanged(false, PhoneNumbersUtils.RemovePhoneNumberSymbol(allowedlistNumber.Number));
                View_CollectionChanged(null, null);
            }
        }

        /// <summary>
        /// Does nothing while View is null, which is the case until LoadAllowedlist sets Source.
        /// Otherwise it subscribes and fills SearchResults immediately. Calling it twice without
        /// unbinding subscribes the handler twice.
        /// </summary>
        public void BindSearchResultsWithCollection()
        {
            if (this.AllowedlistNumbersViewSource.View != null)
            {
                this.AllowedlistNumbersViewSource.View.CollectionChanged += this.View_CollectionChanged;
                this.View_CollectionChanged(null, null);
            }
        }

        /// <summary>
        /// SearchResults is cleared even when there is no view to unsubscribe from.
        /// </summary>
        public void UnbindSearchResultsWithCollection()
        {
            if (this.AllowedlistNumbersViewSource.View != null)
            {
                this.AllowedlistNumbersViewSource.View.CollectionChanged -= this.View_CollectionChanged;
            }
            this.SearchResults.Clear();
        }

        private void View_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateSearchResults();
        }

        /// <summary>
        /// Walks the view with its current-item pointer from first to past the end, so
        /// SearchResults follows the view's order and any filter on it. This leaves the view's
        /// current position after the last item. The do-while body runs at least once, and on an
        /// empty view the null CurrentItem is skipped by the type check.
        /// </summary>
        public void UpdateSearchResults()
        {
            if (this.AllowedlistNumbersViewSource.View != null)
            {
                this.SearchResults.Clear();
                this.AllowedlistNumbersViewSource.View.MoveCurrentToFirst();
                do
                {
                    Models.AllowedListNumber allowedlistNumber = this.AllowedlistNumbersViewSource.View.CurrentItem as Models.AllowedListNumber;
                    if (allowedlistNumber != null)
                    {
                        this.SearchResults.Add(allowedlistNumber);
                    }
                    this.AllowedlistNumbersViewSource.View.MoveCurrentToNext();
                }
                while (!this.AllowedlistNumbersViewSource.View.IsCurrentAfterLast);
            }
        }

        /// <summary>
        /// Appends without clearing AllowedlistNumbers, so each call adds the whole raw list again.
        /// Entries with a contact show the phone-book form of the number and the contact name;
        /// others keep the stored number with NumberVisibility Collapsed.
        /// </summary>
        private void LoadAllowedlist()
        {
            if (this.RawAllowedlist != null)
            {
                foreach (AllowListItem item in this.RawAllowedlist)
                {
                    Models.Contact contact = AppData.GetContact(item.PhoneNumber);
                    if (null != contact)
                    {
                        this.AllowedlistNumbers.Add(new Models.AllowedListNumber() { Number = AppData.GetNumberInPhoneBook(contact, item.PhoneNumber), ContactName = contact.Name, NumberVisibility = Visibility.Visible });
                    }
                    else
                    {
                        this.AllowedlistNumbers.Add(new Models.AllowedListNumber() { Number = item.PhoneNumber, NumberVisibility = Visibility.Collapsed });
                    }
                }
            }
            // Runs even when RawAllowedlist is null, so the view source is always bound. Setting
            // Source creates the View that binding and UpdateSearchResults rely on.
            this.AllowedlistNumbersViewSource.Source = this.AllowedlistNumbers;
        }
    }
}
