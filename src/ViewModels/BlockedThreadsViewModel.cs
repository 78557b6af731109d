/*
 * Keeps the list of blocked-message threads shown to the user, with one entry per sender, and the
 * blacklist and whitelist behind it. LoadBlockedThreads rebuilds that list from the stored raw
 * messages, newest first. AddNewThreads merges a batch of newly stored messages in at the top, and
 * each merged entry replaces the older entry for the same number. Deleting a thread removes it
 * from the list at once but only queues its raw messages in DeletedThreads; DeleteThreadFromFile
 * then writes those removals to storage. Blocking, trusting and unblocking a number stage items in
 * the Tmp lists and flush them to storage at once. They also update the cached lists and report
 * the change through AppData.RpcClient.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.UI.Resources;
using Nokia.SpamFilter.UI.Utils;
using Call = Nokia.SpamFilter.DataAccess.Call;

namespace Nokia.SpamFilter.UI.ViewModels
{
    public class BlockedThreadsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Lazy caches filled from AppData on first read. The property setters reset them to null,
        /// which forces a reload on the next read.
        /// </summary>
        private IList<BlacklistItem> _blacklistItems;
        private IList<Message> _rawBlockedMessages;
        private IList<WhitelistItem> _whitelistItems;

        public BlockedThreadsViewModel()
        {
            BlockedThreads = new ObservableCollection<BlockedMessage>();
            TmpBlacklistItems = new List<BlacklistItem>();
            TmpWhitelistItems = new List<WhitelistItem>();
            DeletedThreads = new List<Message>();
        }

        /// <summary>
        /// Staging buffers. Every add path puts items here and then calls a flush method in the
        /// same call. The flush passes the whole list to storage and clears it, so between public
        /// calls these are normally empty.
        /// </summary>
        private IList<BlacklistItem> TmpBlacklistItems { get; set; }
        private IList<WhitelistItem> TmpWhitelistItems { get; set; }

        /// <summary>
        /// Raw messages of threads already removed from BlockedThreads but not yet removed from
        /// storage. DeleteThreadFromFile writes them out and clears the list; a null or empty list
        /// in DeleteThreads discards them without writing.
        /// </summary>
        public IList<Message> DeletedThreads { get; set; }

        /// <summary>
        /// These static properties belong to the type, not to an instance, so every instance and
        /// any caller with access to the type see the same values.
        /// </summary>
        public static string RemovedThreadPhoneNumber { get; set; }

        public static string RemovedMessageId { get; set; }

        public static string HasReadThreadId { get; set; }

        public static string SaveAsContactPhoneNumber { get; set; }

        public static BlockedMessage DeletedMessage { get; set; }

        public static BlockedMessage ReplacedMessage { get; set; }

        public ObservableCollection<BlockedMessage> BlockedThreads { get; private set; }

        /// <summary>
        /// The setter ignores the assigned value and only clears the cache, so any assignment makes
        /// the next get fetch AppData.RawBlockedMessages again. If AppData returns null, the getter
        /// returns null and tries again on the next read.
        /// </summary>
        public IList<Message> RawBlockedMessages
        {
            get
            {
                if (_rawBlockedMessages == null)
                {
                    _rawBlockedMessages = AppData.RawBlockedMessages;
                }
                return _rawBlockedMessages;
            }
            set { _rawBlockedMessages = null; }
        }

        /// <summary>
        /// Falls back to an empty ObservableCollection when AppData has no blacklist. Callers such
        /// as InBlacklist and BlockNumber can then use Count and Add without a null check.
        /// </summary>
        public IList<BlacklistItem> BlacklistItems
        {
            get
            {
                if (_blacklistItems == null)
                {
                    _blacklistItems = AppData.RawBlacklist;
                    if (null == _blacklistItems)
                    {
                        _blacklistItems = new ObservableCollection<BlacklistItem>();
                    }
                }
                return _blacklistItems;
            }
            set
            {
                _blacklistItems = null;
            }
        }

        /// <summary>
        /// Same lazy pattern as BlacklistItems, but the fallback is a plain List.
        /// </summary>
        public IList<WhitelistItem> WhitelistItems
        {
            get
            {
                if (_whitelistItems == null)
                {
                    _whitelistItems = AppData.RawWhitelist;
                    if (null == _whitelistItems)
                    {
                        _whitelistItems = new List<WhitelistItem>();
                    }
                }
                return _whitelistItems;
            }
            set
            {
                _whitelistItems = null;
            }
        }

        /// <summary>
        /// Set only by LoadData; nothing in this class resets it.
        /// </summary>
        public bool IsDataLoaded { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns without touching the list when PrepareToReadBlockedMessage reports false. The
        /// batch is ordered newest first, so for each number only its newest message becomes a
        /// thread. Older messages from the same exact number string are skipped.
        /// </summary>
        public void AddNewThreads()
        {
            if (!AppData.RpcClient.PrepareToReadBlockedMessage())
                return;

            var newData = AppData.StorageAccessor.GetNewAddedBlockedMessages();
            if (newData != null)
            {
                var phoneNumberList = new List<string>();
                var index = 0; // the batch keeps its newest-first order at the top of the list
                foreach (
                    var message in newData.OrderByDescending(m => { return m.DateTime; }))
                {
                    // Messages with a null or empty number are grouped under the EmptyPhoneNumber
                    // sentinel; GetMessagesInThread later matches on that sentinel.
                    var phoneNumber = string.IsNullOrEmpty(message.PhoneNumber) ? SpamFilterConstants.EmptyPhoneNumber : message.PhoneNumber;
                    // Exact ordinal string match. Two spellings of one number are both kept here,
                    // and the IsSameNumber check below then replaces one with the other.
                    if (phoneNumberList.Any(pn => pn.Equals(phoneNumber))) continue;
                    // When the id is already shown, the number is still recorded as seen, so older
                    // messages in the batch from that number are skipped too.
                    if (BlockedThreads.Any(bt => bt.Id == message.Id)) { phoneNumberList.Add(phoneNumber); continue; } // a full load does not clear the new flag

                    var contact = AppData.GetContact(phoneNumber);
                    var blockedMessage = new BlockedMessage
                        {
                            Id = message.Id,
                            Text = message.Content,
                            HasBeenRead = Convert.ToBoolean(message.HasBeenRead),
                            BlockedBy = message.BlockedBy
                        };

                    try
                    {
                        // The value is read as a UTC tick count. A value that cannot convert to
                        // Int64, or that is outside DateTime's tick range, throws and falls back
                        // to DateTime.MinValue.
                        blockedMessage.BlockedDateTime =
                            new DateTime(Convert.ToInt64(message.DateTime), DateTimeKind.Utc).ToLocalTime();
                    }
                    catch
                    {
                        blockedMessage.BlockedDateTime = DateTime.MinValue;
                    }

                    // Private and unknown senders are recognised here by comparing the number
                    // text, ignoring case, with the constants. LoadBlockedThreads decides this
                    // from message.Type instead.
                    if (phoneNumber.Equals(SpamFilterConstants.PrivateNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        blockedMessage.DisplayName = Resources.Resources.Common_Text_Private;
                        blockedMessage.MobileNumber = new PhoneNumber { Number = phoneNumber };
                    }
                    else if (phoneNumber.Equals(SpamFilterConstants.UnknownNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        blockedMessage.DisplayName = Resources.Resources.Common_Text_Unknown;
                        blockedMessage.MobileNumber = new PhoneNumber { Number = phoneNumber };
                    }
                    else if (contact != null)
                    {
                        blockedMessage.DisplayName = contact.Name;
                        // The shown number is whatever GetNumberInPhoneBook returns for this
                        // contact, which can differ from the raw message number.
                        blockedMessage.MobileNumber = new PhoneNumber { Number = AppData.GetNumberInPhoneBook(contact, phoneNumber) };
                    }
                    else
                    {
                        blockedMessage.DisplayName = phoneNumber;
                        blockedMessage.MobileNumber = new PhoneNumber { Number = phoneNumber };
                    }

                    // Resolve the duplication data in ui.
                    var duplicationBlockedMessage = BlockedThreads.FirstOrDefault(bt => PhoneNumbersUtils.IsSameNumber(bt.MobileNumber.Number, phoneNumber));
                    if (duplicationBlockedMessage != null)
                    {
                        BlockedThreads.Insert(index++, blockedMessage);
                        BlockedThreads.Remove(duplicationBlockedMessage);
                    }
                    else
                    {
                        BlockedThreads.Insert(index++, blockedMessage);
                    }
                    phoneNumberList.Add(phoneNumber);
                }
            }
        }

        /// <summary>
        /// Removes only the first entry whose number matches under IsSameNumber. Storage and
        /// DeletedThreads are left unchanged.
        /// </summary>
        public void RemoveThread(string phoneNumber)
        {
            var blockedMessage = BlockedThreads.FirstOrDefault(bt => PhoneNumbersUtils.IsSameNumber(bt.MobileNumber.Number, phoneNumber));
            if (blockedMessage != null)
            {
                BlockedThreads.Remove(blockedMessage);
            }
        }

        /// <summary>
        /// Matches on message id rather than number, so it also finds private or unknown threads
        /// whose number text is a shared constant.
        /// </summary>
        public void RemovePrivateThread(string id)
        {
            var blockedMessage = BlockedThreads.FirstOrDefault(bt => bt.Id.Equals(id));
            if (blockedMessage != null)
            {
                BlockedThreads.Remove(blockedMessage);
            }
        }

        /// <summary>
        /// With more than one thread, only the flag is set on the existing item. With a single
        /// thread, the item is swapped for a copy marked as read through Remove and Add, so the
        /// collection itself raises change notifications. The copy carries only the fields listed
        /// here.
        /// </summary>
        public void UpdateBlockedThreadToRead(string id)
        {
            var blockedMessage = BlockedThreads.FirstOrDefault(bn => bn.Id.Equals(id));
            if (blockedMessage != null)
            {
                if (BlockedThreads.Count > 1)
                {
                    blockedMessage.HasBeenRead = true;
                }
                else
                {
                    var newBlockedMessage = new BlockedMessage
                    {
                        Id = blockedMessage.Id,
                        BlockedBy = blockedMessage.BlockedBy,
                        MobileNumber = blockedMessage.MobileNumber,
                        BlockedDateTime = blockedMessage.BlockedDateTime,
                        Text = blockedMessage.Text,
                        DisplayName = blockedMessage.DisplayName,
                        HasBeenRead = true
                    };
                    BlockedThreads.Remove(blockedMessage);
                    BlockedThreads.Add(newBlockedMessage);
                }
            }
        }

        /// <summary>
        /// Finds the thread by deletedMessage.Id, so a null deletedMessage throws. Content, id and
        /// date come from replacedMessage, while the number and name are worked out again from the
        /// contact lookup.
        /// </summary>
        public void UpdateBlockedThread(BlockedMessage deletedMessage, BlockedMessage replacedMessage)
        {
            var blockedMessage = BlockedThreads.FirstOrDefault(bn => bn.Id.Equals(deletedMessage.Id));
            if (blockedMessage != null)
            {
                var index = BlockedThreads.IndexOf(blockedMessage);
                var phoneNumber = blockedMessage.MobileNumber.Number;
                var contact = AppData.GetContact(phoneNumber);
                BlockedMessage newBlockedThread;
                if (contact != null)
                {
                    newBlockedThread = new BlockedMessage
                    {
                        MobileNumber = new PhoneNumber { Number = AppData.GetNumberInPhoneBook(contact, blockedMessage.MobileNumber.Number) },
                        DisplayName = contact.Name,
                        Id = replacedMessage.Id,
                        BlockedDateTime = replacedMessage.BlockedDateTime,
                        Text = replacedMessage.Text,
                        HasBeenRead = replacedMessage.HasBeenRead,
                        BlockedBy = replacedMessage.BlockedBy,
                    };

                }
                else
                {
                    newBlockedThread = new BlockedMessage
                    {
                        MobileNumber = blockedMessage.MobileNumber,
                        DisplayName = phoneNumber,
                        Id = replacedMessage.Id,
                        BlockedDateTime = replacedMessage.BlockedDateTime,
                        Text = replacedMessage.Text,
                        HasBeenRead = replacedMessage.HasBeenRead,
                        BlockedBy = replacedMessage.BlockedBy,
                    };
                }

                // Inserting first pushes the old item to index + 1, so the new item takes its
                // exact slot; the old item is then removed.
                BlockedThreads.Insert(index, newBlockedThread);
                BlockedThreads.Remove(blockedMessage);
            }
        }

        /// <summary>
        /// Rebuilds one thread's name and shown number from the current contact data. Its content
        /// and read state stay the same. Without a contact, DisplayName becomes the number argument
        /// as passed, not the stored form.
        /// </summary>
        public void UpdateBlockedThread(string number)
        {
            var blockedMessage = BlockedThreads.FirstOrDefault(bn => PhoneNumbersUtils.IsSameNumber(bn.MobileNumber.Number, number));
            if (blockedMessage != null)
            {
                int index = BlockedThreads.IndexOf(blockedMessage);
                var contact = AppData.GetContact(number);
                BlockedMessage newBlockedThread;
                if (contact != null)
                {
                    newBlockedThread = new BlockedMessage
                        {
                            MobileNumber = new PhoneNumber { Number = AppData.GetNumberInPhoneBook(contact, blockedMessage.MobileNumber.Number) },
                            DisplayName = contact.Name,
                            Id = blockedMessage.Id,
                            BlockedDateTime = blockedMessage.BlockedDateTime,
                            Text = blockedMessage.Text,
                            HasBeenRead = blockedMessage.HasBeenRead,
                            BlockedBy = blockedMessage.BlockedBy
                        };
                }
                else
                {
                    newBlockedThread = new BlockedMessage
                        {
                            MobileNumber = blockedMessage.MobileNumber,
                            DisplayName = number,
                            Id = blockedMessage.Id,
                            BlockedDateTime = blockedMessage.BlockedDateTime,
                            Text = blockedMessage.Text,
                            HasBeenRead = blockedMessage.HasBeenRead,
                            BlockedBy = blockedMessage.BlockedBy
                        };
                }

                BlockedThreads.Insert(index, newBlockedThread);
                BlockedThreads.Remove(blockedMessage);
            }
        }

        /// <summary>
        /// Full reload; any threads merged earlier by AddNewThreads are discarded and rebuilt from
        /// RawBlockedMessages.
        /// </summary>
        public void LoadData()
        {
            LoadBlockedThreads();
            IsDataLoaded = true;
        }

        /// <summary>
        /// The empty check only skips the scan; Any on an empty list would also return false.
        /// </summary>
        public bool InBlacklist(string number)
        {
            if (BlacklistItems.Count == 0)
            {
                return false;
            }

            // The blacklist is compared with a different IsSameNumber overload than the whitelist,
            // so the same pair of numbers can match in one list and not the other.
            return BlacklistItems.Any(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
        }

        public bool InWhitelist(string number)
        {
            if (null == WhitelistItems)
            {
                return false;
            }

            return WhitelistItems.Any(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
        }

        /// <summary>
        /// Sends all queued messages in one RemoveBlockedMessage call, then empties the queue so
        /// they are not sent twice.
        /// </summary>
        public void DeleteThreadFromFile()
        {
            if (DeletedThreads != null && DeletedThreads.Count() > 0)
            {
                AppData.StorageAccessor.RemoveBlockedMessage(DeletedThreads);
                DeletedThreads.Clear();
            }
        }

        /// <summary>
        /// Nothing is written to storage here; the thread's raw messages wait in DeletedThreads
        /// until DeleteThreadFromFile runs.
        /// </summary>
        public void DeleteThread(BlockedMessage blockedThread)
        {
            if (blockedThread != null && BlockedThreads.Contains(blockedThread))
            {
                BlockedThreads.Remove(blockedThread);
                var deletedMessageList = GetMessagesInThread(blockedThread);
                foreach (var message in deletedMessageList)
                {
                    DeletedThreads.Add(message);
                }
            }
        }

        /// <summary>
        /// A null or empty argument means delete everything. The list and the pending queue are
        /// cleared, and RemoveBlockedMessage(null) is called at once instead of being queued.
        /// </summary>
        public void DeleteThreads(IList blockedThreads)
        {
            if (blockedThreads != null && blockedThreads.Count > 0)
            {
                // Each pass reads element 0 again, so the loop ends only once removing an item
                // from BlockedThreads also shrinks blockedThreads.
                while (blockedThreads.Count > 0)
                {
                    // The "as" cast yields null for elements that are not BlockedMessage, and
                    // Contains(null) is then false.
                    var blockedMessage = blockedThreads[0] as BlockedMessage;
                    if (BlockedThreads.Contains(blockedMessage))
                    {
                        var deletedMessageList = GetMessagesInThread(blockedMessage);
                        foreach (var message in deletedMessageList)
                        {
                            DeletedThreads.Add(message);
                        }
                        BlockedThreads.Remove(blockedMessage);
                    }
                }
            }
            else
            {
                BlockedThreads.Clear();
                DeletedThreads.Clear();
                AppData.StorageAccessor.RemoveBlockedMessage(null);
            }
        }

        private void AddWhitelistNumberToFile()
        {
            if (TmpWhitelistItems != null && TmpWhitelistItems.Count() > 0)
            {
                AppData.StorageAccessor.AddWhitelist(TmpWhitelistItems);
                TmpWhitelistItems.Clear();
            }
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
        /// Null or empty numbers are ignored. Storage receives AddWhitelist even for a number
        /// already trusted; only the in-memory cache checks for duplicates first.
        /// </summary>
        public void TrustPhoneNumber(string phoneNumber)
        {
            if (!String.IsNullOrEmpty(phoneNumber))
            {
                TmpWhitelistItems.Add(new WhitelistItem { PhoneNumber = phoneNumber });
                AddWhitelistNumberToFile();

                if (WhitelistItems != null && !WhitelistItems.Any(b => PhoneNumbersUtils.IsSameNumber(b.PhoneNumber, phoneNumber)))
                {
                    WhitelistItems.Add(new WhitelistItem { PhoneNumber = phoneNumber });
                }

                // In this file, (true, true) goes with blocking, (true, false) with unblocking,
                // (false, true) with trusting and (false, false) with removing from the whitelist.
                // The number is sent with symbols stripped.
                AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, true, PhoneNumbersUtils.RemovePhoneNumberSymbol(phoneNumber));
            }
        }

        private void RemoveBlacklistFromFile()
        {
            if (TmpBlacklistItems != null && TmpBlacklistItems.Count() > 0)
            {
                AppData.StorageAccessor.RemoveBlacklist(TmpBlacklistItems);
                TmpBlacklistItems.Clear();
            }
        }

        private void AddBlacklistToFile()
        {
            if (TmpBlacklistItems != null && TmpBlacklistItems.Count() > 0)
            {
                AppData.StorageAccessor.AddBlacklist(TmpBlacklistItems);
                TmpBlacklistItems.Clear();
            }
        }

        /// <summary>
        /// Storage gets AddBlacklist even when an equal number is already listed; only the cached
        /// list checks for duplicates, using the same overload as InBlacklist.
        /// </summary>
        public void BlockNumber(string number)
        {
            TmpBlacklistItems.Add(new BlacklistItem { PhoneNumber = number });
            AddBlacklistToFile();

            var existingItem = BlacklistItems.FirstOrDefault(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
            if (existingItem == null)
            {
                BlacklistItems.Add(new BlacklistItem { PhoneNumber = number });
            }

            // The whitelist cleanup runs only when the block notification returns true and the
            // number is currently trusted.
            if (AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, true, PhoneNumbersUtils.RemovePhoneNumberSymbol(number)) && InWhitelist(number))
            {
                // Remove from whitelist
                AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, false, AppData.NormalizePhoneNumber(number)); // Remove from whitelist database

                var whitelistItem = WhitelistItems.FirstOrDefault(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
                if (whitelistItem != null)
                {
                    WhitelistItems.Remove(whitelistItem);
                }
                // The storage removal gets a new item holding the number as passed, not the
                // whitelist entry found above.
                TmpWhitelistItems.Add(new WhitelistItem { PhoneNumber = number });
                RemoveWhitelistFromFile();
            }
        }

        /// <summary>
        /// FirstOrDefault is repeated after each removal, because the list cannot be changed while
        /// it is being enumerated. Every matching entry is removed and announced with its own
        /// stored number. Example: two entries match, giving two notifications and then one
        /// RemoveBlacklist call carrying both.
        /// </summary>
        public void UnblockNumber(string number)
        {
            if (BlacklistItems.Count != 0)
            {
                BlacklistItem matchingItem;
                while (true)
                {
                    matchingItem = BlacklistItems.FirstOrDefault(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
                    if (matchingItem == null)
                    {
                        break;
                    }
                    TmpBlacklistItems.Add(matchingItem);
                    BlacklistItems.Remove(matchingItem);

                    AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, false, PhoneNumbersUtils.RemovePhoneNumberSymbol(matchingItem.PhoneNumber));
                }
                RemoveBlacklistFromFile();
            }
        }

        /// <summary>
        /// Only the first message seen for each exact number string becomes a thread, and messages
        /// are visited newest first. Unlike AddNewThreads, an empty number is kept as is and not
        /// mapped to EmptyPhoneNumber.
        /// </summary>
        private void LoadBlockedThreads()
        {
            BlockedThreads.Clear();
            var phoneNumberList = new List<string>();

            foreach (var message in RawBlockedMessages.OrderByDescending(m => { return m.DateTime; }))
            {
                var phoneNumber = message.PhoneNumber;
                if (phoneNumberList.Any(pn => pn.Equals(phoneNumber, StringComparison.Ordinal))) continue;

                var contact = AppData.GetContact(phoneNumber);
                var blockedMessage = new BlockedMessage
                    {
                        Id = message.Id,
                        Text = message.Content,
                        HasBeenRead = Convert.ToBoolean(message.HasBeenRead),
                        BlockedBy = message.BlockedBy
                    };

                try
                {
                    blockedMessage.BlockedDateTime =
                        new DateTime(Convert.ToInt64(message.DateTime), DateTimeKind.Utc).ToLocalTime();
                }
                catch
                {
                    blockedMessage.BlockedDateTime = DateTime.MinValue;
                }

                // The seen-list records the constant, but the check above compares the raw message
                // number. Later private or unknown messages are therefore skipped only when their
                // raw number equals that constant.
                if (message.Type == Call.PhoneNumberType.Private)
                {
                    phoneNumber = SpamFilterConstants.PrivateNumber;
                    blockedMessage.DisplayName = Resources.Resources.Common_Text_Private;
                    blockedMessage.MobileNumber = new PhoneNumber { Number = phoneNumber.Trim() };
                }
                else if (message.Type == Call.PhoneNumberType.Unknown)
                {
                    phoneNumber = SpamFilterConstants.UnknownNumber;
                    blockedMessage.DisplayName = Resources.Resources.Common_Text_Unknown;
                    blockedMessage.MobileNumber = new PhoneNumber { Number = phoneNumber.Trim() };
                }
                else if (contact != null)
                {
                    blockedMessage.DisplayName = contact.Name;
                    blockedMessage.MobileNumber = new PhoneNumber
                    {
                        Number = AppData.GetNumberInPhoneBook(contact, phoneNumber)
                    };
                }
                else
                {
                    blockedMessage.DisplayName = phoneNumber;
                    blockedMessage.MobileNumber = new PhoneNumber {Number = phoneNumber};
                }

                BlockedThreads.Add(blockedMessage);
                phoneNumberList.Add(phoneNumber);
            }
        }

        /// <summary>
        /// Returns the raw messages that belong to a shown thread, ready to be queued for deletion.
        /// </summary>
        private IList<Message> GetMessagesInThread(BlockedMessage blockedMessage)
        {
            var rawData = RawBlockedMessages;
            // When IsEnabled is false, only the message with the thread's own id is returned, not
            // every message from that number.
            if (!blockedMessage.IsEnabled)
                return rawData.Where(m => m.Id.Equals(blockedMessage.Id)).ToList();

            var contact = AppData.GetContact(blockedMessage.MobileNumber.Number);
            IList<Message> deletedMessageList;
            if (contact == null)
            {
                // The EmptyPhoneNumber sentinel from AddNewThreads is matched against raw messages
                // with a null or empty number, since IsSameNumber is not used for that case.
                if (blockedMessage.MobileNumber.Number.Equals(SpamFilterConstants.EmptyPhoneNumber))
                {
                    deletedMessageList = rawData.Where(m => String.IsNullOrEmpty(m.PhoneNumber)).ToList();
                }
                else
                {
                    // The contact and no-contact branches apply the same IsSameNumber filter on
                    // the thread's shown number.
                    deletedMessageList =
                    rawData.Where(m => PhoneNumbersUtils.IsSameNumber(m.PhoneNumber, blockedMessage.MobileNumber.Number)).ToList();
                }
            }
            else
            {
                deletedMessageList =
                    rawData.Where(m => PhoneNumbersUtils.IsSameNumber(m.PhoneNumber, blockedMessage.MobileNumber.Number)).ToList();
            }
            return deletedMessageList;
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot make the call itself hit null.
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
