/*
 * Keeps the blocked-call list shown to the user and tracks blacklist, whitelist and call-log edits
 * until they are written to storage. LoadData fills BlockedCalls from AppData's stored calls,
 * newest first, and AddNewBlockedCalls later puts newly logged calls on top; both turn each number
 * into a contact name or a private or unknown label. Edits happen in memory first: deletions
 * collect in DeletedCalls and blacklist edits in AddedBlacklistItems and RemovedBlacklistItems,
 * and they reach storage only when DeleteCallFromFile, AddBlacklistToFile or
 * RemoveBlacklistFromFile is called. Blacklist and whitelist changes are reported to the RPC
 * client as they happen, and a whitelisted number that gets blocked is taken off the whitelist,
 * with that removal saved at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.UI.Resources;
using Nokia.SpamFilter.DataAccess;
namespace Nokia.SpamFilter.UI.ViewModels
{
    public class BlockedCallsViewModel : INotifyPropertyChanged
    {
        private IList<BlacklistItem> _blacklistItems;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static, so one value is shared by every instance of this view model.
        /// </summary>
        public static String SaveAsContactPhoneNumber { get; set; }

        // Constructor
        public BlockedCallsViewModel()
        {
            // Every pending-change list is created here, so the block, unblock and delete methods
            // can add to them without null checks.
            BlockedCalls = new ObservableCollection<BlockedCall>();
            RemovedBlacklistItems = new List<BlacklistItem>();
            AddedBlacklistItems = new List<BlacklistItem>();
            DeletedCalls = new List<Call>();
            TmpWhitelistItems = new List<WhitelistItem>();
        }

        /// <summary>
        /// A collection of blocked call items.
        /// </summary>
        public ObservableCollection<BlockedCall> BlockedCalls { private set; get; }

        public IList<BlacklistItem> RemovedBlacklistItems { get; set; }

        public IList<BlacklistItem> AddedBlacklistItems { get; set; }

        /// <summary>
        /// Holds whitelist entries waiting to be removed from storage; BlockNumber fills it and
        /// RemoveWhitelistFromFile empties it right after.
        /// </summary>
        private IList<WhitelistItem> TmpWhitelistItems { get; set; }

        private IList<WhitelistItem> _whitelistItems;
        public IList<WhitelistItem> WhitelistItems
        {
            get
            {
                // Loaded lazily from AppData.RawWhitelist on first read, falling back to an empty
                // list so callers never get null.
                if (this._whitelistItems == null)
                {
                    this._whitelistItems = AppData.RawWhitelist;
                    if (this._whitelistItems == null)
                    {
                        _whitelistItems = new List<WhitelistItem>();
                    }
                }
                return _whitelistItems;
            }
            // The assigned value is ignored: any assignment only drops the cache, so the next read
            // loads AppData.RawWhitelist again.
            set { this._whitelistItems = null; }
        }

        /// <summary>
        /// Calls removed from the view but not yet removed from storage; DeleteCallFromFile writes
        /// and clears them.
        /// </summary>
        public IList<Call> DeletedCalls { get; set; }

        #region Members

        /// <summary>
        /// Same lazy load as WhitelistItems, from AppData.RawBlacklist, with an empty
        /// ObservableCollection as the fallback.
        /// </summary>
        public IList<BlacklistItem> BlacklistItems
        {
            get
            {
                if (_blacklistItems == null)
                {
                    _blacklistItems = AppData.RawBlacklist;
                    if (_blacklistItems == null)
                    {
                        _blacklistItems = new ObservableCollection<BlacklistItem>();
                    }
                }
                return _blacklistItems;
            }
            // As with WhitelistItems, assigning only clears the cache and forces a reload on the
            // next read.
            set { _blacklistItems = null; }
        }

        IList<Call> _rawBlockedCalls;
        public IList<Call> RawBlockedCalls
        {
            get
            {
                // Cached on first read; unlike the lists above there is no empty fallback, so this
                // returns whatever AppData.RawBlockedCalls gave.
                if (this._rawBlockedCalls == null)
                {
                    _rawBlockedCalls = AppData.RawBlockedCalls;
                }
                return _rawBlockedCalls;
            }
        }

        #endregion
        #region Methods

        public void AddNewBlockedCalls()
        {

            // When the RPC client refuses, nothing is read and BlockedCalls stays as it was.
            if (AppData.RpcClient.PrepareToReadBlockedCall() == false)
            {
                return;
            }

            IList<Call> blockedCallLogs = AppData.StorageAccessor.GetNewAddedBlockedCalls();
            if (blockedCallLogs != null)
            {
                // Calls are taken oldest first and each is inserted at index 0, so the newest ends
                // up on top: calls at t1 < t2 give t2 above t1, the same order LoadBlockedCalls
                // produces.
                foreach (Call blockedCallLog in blockedCallLogs.OrderBy(c => c.DateTime))
                {
                    if (BlockedCalls.Any(b => b.Id == blockedCallLog.Id)) continue; // a full load does not clear the new flag
                    // A null or empty logged number is treated as the private number, so it falls
                    // into the private branch below.
                    String number = (String.IsNullOrEmpty(blockedCallLog.PhoneNumber)) ? SpamFilterConstants.PrivateNumber : blockedCallLog.PhoneNumber;
                    BlockedCall blockedCall = new BlockedCall();
                    blockedCall.Id = blockedCallLog.Id;
                    blockedCall.BlockedBy = blockedCallLog.BlockedBy;
                    try
                    {
                        // The stored value is read as a UTC tick count and shown in local time; a
                        // value that is not numeric or is out of range throws and is handled
                        // below.
                        blockedCall.BlockedDateTime = new System.DateTime(System.Convert.ToInt64(blockedCallLog.DateTime), DateTimeKind.Utc).ToLocalTime();
                    }
                    catch
                    {
                        // Parse DateTime error, set it to the lowest value, so that item can be shown at the bottom
                        blockedCall.BlockedDateTime = DateTime.MinValue;
                    }
                    // Here private and unknown calls are recognised by comparing the number text
                    // without regard to case, while LoadBlockedCalls uses the call's Type instead.
                    if (number.Equals(SpamFilterConstants.PrivateNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        blockedCall.DisplayName = Resources.Resources.Common_Text_Private;
                        blockedCall.MobileNumber = new PhoneNumber { Number = number };
                    }
                    else if (number.Equals(SpamFilterConstants.UnknownNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        blockedCall.DisplayName = Resources.Resources.Common_Text_Unknown;
                        blockedCall.MobileNumber = new PhoneNumber { Number = number };
                    }
                    else
                    {
                        // Find contact in phone book
                        var currentContact = AppData.GetContact(number);
                        if (currentContact != null)
                        {
                            blockedCall.DisplayName = currentContact.Name;
                            blockedCall.MobileNumber = new PhoneNumber
                            {
                                Number = AppData.GetNumberInPhoneBook(currentContact, number)
                            };
                        }
                        else
                        {
                            blockedCall.DisplayName = number;
                            blockedCall.MobileNumber = new PhoneNumber
                            {
                                Number = number
                            };
                        }
                        // Keeps the list at its cap by dropping the last, oldest item before the
                        // insert; with a cap of 3 and 3 items shown, index 2 is removed and the
                        // new call goes in at 0, leaving 3.
                        if (this.BlockedCalls.Count >= SpamFilterConstants.MaximumBlockedHistoryItem)
                        {
                            this.BlockedCalls.RemoveAt(BlockedCalls.Count - 1);
                        }
                    }
                    BlockedCalls.Insert(0, blockedCall);
                }
            }
        }
        /// <summary>
        /// Rebuilds every shown call whose number matches, so a contact that was just added or
        /// changed gets its name shown.
        /// </summary>
        public void UpdateBlockedCall(string number)
        {
            // Matches are copied out first because BlockedCalls is changed inside the loop below.
            var matchingCalls = new List<BlockedCall>();
            // Where is lazy, so the matches are copied into matchingCalls before the collection is
            // edited below; editing while enumerating the query would throw.
            var matchQuery = BlockedCalls.Where(bn => PhoneNumbersUtils.IsSameNumber(bn.MobileNumber.Number, number));

            foreach (var item in matchQuery)
			{
                matchingCalls.Add(item);
			}
            if (matchingCalls != null)
            {
                foreach (BlockedCall callItem in matchingCalls)
                {
                    int index = BlockedCalls.IndexOf(callItem);
                    // With no matching contact, the shown name becomes the number passed in, not
                    // the number stored on the call.
                    Contact contact = AppData.GetContact(number);
                    BlockedCall blockedItem;
                    if (contact != null)
                    {
                        blockedItem = new BlockedCall
                        {
                            Id = callItem.Id,
                            MobileNumber = new PhoneNumber
                            {
                                Number = AppData.GetNumberInPhoneBook(contact, callItem.MobileNumber.Number)
                            },
                            DisplayName = contact.Name,
                            BlockedDateTime = callItem.BlockedDateTime,
                            BlockedBy = callItem.BlockedBy
                        };
                    }
                    else
                    {
                        blockedItem = new BlockedCall
                        {
                            Id = callItem.Id,
                            MobileNumber = callItem.MobileNumber,
                            DisplayName = number,
                            BlockedDateTime = callItem.BlockedDateTime,
                            BlockedBy = callItem.BlockedBy
                        };
                    }
                    // Inserting the new item at the old index pushes the old one to index + 1, and
                    // removing it afterwards leaves the new item in the same place; swapping in a
                    // new object raises collection change events the view can react to.
                    BlockedCalls.Insert(index, blockedItem);
                    BlockedCalls.Remove(callItem);
                }
            }
        }


        /// <summary>
        /// Set only by LoadData; nothing in this class sets it back to false.
        /// </summary>
        public Boolean IsDataLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// Loads the blocked calls into the BlockedCalls collection.
        /// </summary>
        public void LoadData()
        {
            // Load blocked call list
            LoadBlockedCalls();

            IsDataLoaded = true;
        }

        #endregion  // Methods

        /// <summary>
        /// Uses the same IsSameNumber overload with 7 as every other blacklist match here, so it
        /// agrees with BlockNumber and UnblockNumber.
        /// </summary>
        public bool InBlacklist(string number)
        {
            return (BlacklistItems != null) ? BlacklistItems.Any(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number)) : false;
        }

        /// <summary>
        /// Writes the queued deletions to storage in one call and empties the queue; with nothing
        /// queued, storage is not touched.
        /// </summary>
        public void DeleteCallFromFile()
        {
            if (DeletedCalls != null && DeletedCalls.Count() > 0)
            {
                AppData.StorageAccessor.RemoveBlockedCall(DeletedCalls);
                DeletedCalls.Clear();
            }
        }

        /// <summary>
        /// Removes the call from the view only and queues it, so storage changes only when
        /// DeleteCallFromFile runs.
        /// </summary>
        public void DeleteBlockedCall(BlockedCall blockedCall)
        {
            if (blockedCall != null && BlockedCalls.Contains(blockedCall))
            {
                BlockedCalls.Remove(blockedCall);
                DeletedCalls.Add(blockedCall.ConvertToCall());
            }
        }


        /// <summary>
        /// A non-empty list deletes only those calls, queued as in DeleteBlockedCall; a null or
        /// empty list clears everything.
        /// </summary>
        public void DeleteBlockedCalls(System.Collections.IList blockedCalls)
        {
            if (blockedCalls != null && blockedCalls.Count > 0)
            {
                // The loop never removes from blockedCalls itself, so it ends only if removing an
                // item from BlockedCalls also drops it from blockedCalls, as with a list that
                // mirrors this collection's items.
                while(blockedCalls.Count >0)
                {
                    BlockedCall blockedCallItem = blockedCalls[0] as BlockedCall;
                    if (BlockedCalls.Contains(blockedCallItem))
                    {
                        BlockedCalls.Remove(blockedCallItem);
                        DeletedCalls.Add(blockedCallItem.ConvertToCall());
                    }
                }
                return;
            }
            // Clear-all empties the view and the queue, then calls RemoveBlockedCall with null
            // right away instead of waiting for DeleteCallFromFile.
            BlockedCalls.Clear();
            DeletedCalls.Clear();
            AppData.StorageAccessor.RemoveBlockedCall(null);
        }

        /// <summary>
        /// Writes queued blacklist removals in one call and clears the queue; with an empty queue,
        /// nothing is written.
        /// </summary>
        public void RemoveBlacklistFromFile()
        {
            if (RemovedBlacklistItems != null && RemovedBlacklistItems.Count() > 0)
            {
                AppData.StorageAccessor.RemoveBlacklist(RemovedBlacklistItems);
                RemovedBlacklistItems.Clear();
            }
        }

        public void AddBlacklistToFile()
        {
            // Returns early when the blacklist is empty or has as many entries as
            // AppData.RawBlacklist, so in those cases pending additions stay queued and are not
            // written.
            if (BlacklistItems == null || BlacklistItems.Count == 0 || (AppData.RawBlacklist != null && BlacklistItems.Count == AppData.RawBlacklist.Count))
            {
                return;
            }
            if (AddedBlacklistItems != null && AddedBlacklistItems.Count() > 0)
            {
                AppData.StorageAccessor.AddBlacklist(AddedBlacklistItems);
                AddedBlacklistItems.Clear();
            }
        }

        /// <summary>
        /// Updates the in-memory lists and the RPC client at once, while writing the blacklist to
        /// storage waits for AddBlacklistToFile.
        /// </summary>
        public void BlockNumber(string number)
        {
            // Cancels a pending removal of this number, so blocking after unblocking does not
            // delete the entry on the next save.
            BlacklistItem removedBlacklistItem = RemovedBlacklistItems.FirstOrDefault(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
            if (removedBlacklistItem != null)
            {
                RemovedBlacklistItems.Remove(removedBlacklistItem);
            }
            //Add into addedBlacklistItems
            AddedBlacklistItems.Add(new BlacklistItem() { PhoneNumber=number });

            // The pending-additions list gets an entry on every call, but the shown blacklist gets
            // one only if no matching entry exists.
            BlacklistItem existingItem = BlacklistItems.FirstOrDefault(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
            if (existingItem == null)
            {
                //Add into blacklist, check if not exists before add
                BlacklistItems.Add(new BlacklistItem() { PhoneNumber = number, });
            }

            //Notify RPC
            Boolean answer = AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, true, PhoneNumbersUtils.RemovePhoneNumberSymbol(number));
            // The whitelist is only changed when the RPC client accepted the blacklist change.
            if (answer == true && InWhitelist(number))
            {
                // Remove from whitelist
                AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, false, AppData.NormalizePhoneNumber(number));

                // Whitelist matching uses the IsSameNumber overload without the 7, unlike the
                // blacklist lookups.
                var removedWhiteListItem = WhitelistItems.FirstOrDefault(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
                if (removedWhiteListItem != null)
                {
                    WhitelistItems.Remove(removedWhiteListItem);
                }

                TmpWhitelistItems.Add(new WhitelistItem() { PhoneNumber = number });
                // Unlike blacklist edits, the whitelist removal is saved right away.
                RemoveWhitelistFromFile();
            }
        }

        /// <summary>
        /// WhitelistItems never returns null, so the check only returns false when no entry
        /// matches.
        /// </summary>
        public bool InWhitelist(string number)
        {
            if (WhitelistItems == null)
            {
                return false;
            }
            return WhitelistItems.Any(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
        }

        private void RemoveWhitelistFromFile()
        {
            if (TmpWhitelistItems != null && TmpWhitelistItems.Count() > 0)
            {
                AppData.StorageAccessor.RemoveWhitelist(TmpWhitelistItems);
                TmpWhitelistItems.Clear();
            }
        }

        /// <summary>
        /// Keeps looping until no entry matches, so every duplicate entry for the number is
        /// removed, not just the first.
        /// </summary>
        public void UnblockNumber(string number)
        {
            //Remove from blacklist
            while (BlacklistItems.Count!=0)
            {
                BlacklistItem removedBlackListItem = BlacklistItems.FirstOrDefault(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
                if (removedBlackListItem == null)
                {
                    break;
                }
                // Each removed entry is queued for RemoveBlacklistFromFile; one matching pending
                // addition is cancelled per pass so it is not written later.
                this.RemovedBlacklistItems.Add(removedBlackListItem);
                this.BlacklistItems.Remove(removedBlackListItem);

                //Check if this number have been added into blacklist file
                var addedBlackListItem = this.AddedBlacklistItems.FirstOrDefault(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
                if (addedBlackListItem != null)
                {
                    this.AddedBlacklistItems.Remove(addedBlackListItem);
                }

                // The RPC client gets the number as stored on the removed entry, with symbols
                // stripped, not the number passed in, once for each entry removed.
                AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, false, PhoneNumbersUtils.RemovePhoneNumberSymbol(removedBlackListItem.PhoneNumber));
            }
           
        }

        public Contact GetContact(BlockedCall blockedCall)
        {
            return AppData.GetContact(blockedCall.MobileNumber.Number);
        }


        /// <summary>
        /// Adds to BlockedCalls without clearing it first; items come newest first and are
        /// appended, so the newest stays on top.
        /// </summary>
        private void LoadBlockedCalls()
        {
            foreach (Call blockedCallLog in RawBlockedCalls.OrderByDescending(c => c.DateTime))
            {
                String number = blockedCallLog.PhoneNumber;
                BlockedCall blockedCall = new BlockedCall();
                blockedCall.Id = blockedCallLog.Id;
                blockedCall.BlockedBy = blockedCallLog.BlockedBy;
                try
                {
                    blockedCall.BlockedDateTime = new System.DateTime(System.Convert.ToInt64(blockedCallLog.DateTime), DateTimeKind.Utc).ToLocalTime();
                }
                catch
                {
                    // Parse DateTime error, set it to the lowest value, so that item can be shown at the bottom
                    blockedCall.BlockedDateTime = DateTime.MinValue;
                }
                // Private and unknown calls get the fixed constant number and a label; other calls
                // are shown by contact name, or by their raw number when no contact matches.
                if (blockedCallLog.Type == Call.PhoneNumberType.Private)
                {
                    number = SpamFilterConstants.PrivateNumber;
                    blockedCall.DisplayName = Resources.Resources.Common_Text_Private;
                    blockedCall.MobileNumber = new PhoneNumber { Number = number.Trim() };
                }
                else if (blockedCallLog.Type == Call.PhoneNumberType.Unknown)
                {
                    number = SpamFilterConstants.UnknownNumber;
                    blockedCall.DisplayName = Resources.Resources.Common_Text_Unknown;
                    blockedCall.MobileNumber = new PhoneNumber { Number = number.Trim() };
                }
                else
                {
                    // Find contact in phone book
                    var currentContact = AppData.GetContact(number);
                    if (currentContact != null)
                    {
                        blockedCall.DisplayName = currentContact.Name;
                        blockedCall.MobileNumber = new PhoneNumber
                        {
                            Number = AppData.GetNumberInPhoneBook(currentContact, number)
                        };
                    }
                    else
                    {
                        blockedCall.DisplayName = number;
                        blockedCall.MobileNumber = new PhoneNumber
                        {
                            Number = number
                        };
                    }
                }
                BlockedCalls.Add(blockedCall);
            }
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
