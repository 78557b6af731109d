/*
 * Builds the list of blocked messages for one sender thread and lets the user delete them, trust
 * the sender, or block and unblock the sender's number. Raw data is read lazily from AppData into
 * per-instance fields: blocked messages, whitelist and blacklist. LoadData filters the raw
 * messages down to the thread, orders them newest first, wraps them as BlockedMessage items and
 * marks unread ones read, both in memory and in storage. Single deletions are queued in
 * DeletedMessages until DeleteMessageFromFile writes them out, while DeleteThread writes at once.
 * Changes to the thread's newest message and to its read state reach BlockedThreadsViewModel
 * through its static fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.Utils;
using Microsoft.Phone.Data.Linq;


namespace Nokia.SpamFilter.UI.ViewModels
{
    public class BlockedMessagesInTheadViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each cache stays null until its property is first read, and goes back to null whenever
        /// that property's setter runs.
        /// </summary>
        private IList<Message> _rawBlockedMessages = null;
        private IList<WhitelistItem> _whitelistItems = null;
        private IList<BlacklistItem> _blacklistItems = null;

        /// <summary>
        /// On the first read the getter takes AppData.RawWhitelist. If that is null, the getter
        /// returns null and tries AppData again on the next read, which is why IsNumberInWhitelist
        /// checks for null.
        /// </summary>
        public IList<WhitelistItem> WhitelistItems
        {
            get
            {
                if (_whitelistItems == null)
                {
                    _whitelistItems = AppData.RawWhitelist;
                }

                return _whitelistItems;
            }
            // The assigned value is ignored. Assigning anything only clears the cache, so the next
            // read reloads it from AppData.
            set { _whitelistItems = null;  } 
        }

        /// <summary>
        /// All three collections start empty. BlockedMessages is filled only by LoadData or
        /// LoadOldBlockedMessagesInThread.
        /// </summary>
        public BlockedMessagesInTheadViewModel()
        {
            this.BlockedMessages = new ObservableCollection<BlockedMessage>();
            this.DeletedMessages = new List<Message>();
            this.TmpBlacklistItems = new List<BlacklistItem>();
        }

        /// <summary>
        /// Staging buffer for blacklist storage writes. BlockNumber and UnblockNumber fill it, then
        /// flush it through AddBlacklistToFile or RemoveBlacklistFromFile, which clear it after
        /// writing.
        /// </summary>
        private IList<BlacklistItem> TmpBlacklistItems { get; set; }

        /// <summary>
        /// Unlike the whitelist, a null AppData.RawBlacklist is replaced by a new empty collection.
        /// Because that collection is kept in the field, the getter does not return null after the
        /// first read.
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
            set { _blacklistItems = null;  } 
        }

        public ObservableCollection<BlockedMessage> BlockedMessages { get; private set; }

        /// <summary>
        /// May stay null when AppData has no blocked messages. The counting and loading methods
        /// return early in that case.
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
            set
            {
                _rawBlockedMessages = null;
            }
        }

        /// <summary>
        /// Raw messages removed from the view but not yet removed from storage.
        /// DeleteMessageFromFile writes them out and empties the list.
        /// </summary>
        public IList<Message> DeletedMessages { get; set; }

        public bool IsDataLoaded { get; private set; }

        /// <summary>
        /// Loading appends to BlockedMessages without clearing it, so a second call adds the
        /// thread's messages again. IsDataLoaded becomes true even when the raw list was null and
        /// nothing was added.
        /// </summary>
        public void LoadData(string phoneNumber, string id)
        {
            this.LoadBlockedMessagesInThread(phoneNumber, id);

            this.IsDataLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing while the queue is empty. After a write the queue is cleared, so the same
        /// messages are not sent for removal twice.
        /// </summary>
        public void DeleteMessageFromFile()
        {
            if (this.DeletedMessages != null && this.DeletedMessages.Count() > 0)
            {
                AppData.StorageAccessor.RemoveBlockedMessage(this.DeletedMessages);
                this.DeletedMessages.Clear();
            }
        }

        /// <summary>
        /// The number is only checked for being non-empty. The messages removed are those currently
        /// shown in BlockedMessages, converted back to raw form. BlockedMessages and
        /// DeletedMessages are left as they are.
        /// </summary>
        public void DeleteThread(string phoneNumber)
        {
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                IList<Message> messages = new List<Message>();
                foreach (BlockedMessage msg in this.BlockedMessages)
                {
                    messages.Add(msg.ConvertToRawMessage());
                }

                AppData.StorageAccessor.RemoveBlockedMessage(messages);
            }
        }

        /// <summary>
        /// The raw message is found by Id in RawBlockedMessages. Both that lookup and membership in
        /// BlockedMessages must succeed, otherwise nothing changes.
        /// </summary>
        public void DeleteBlockedMessage(BlockedMessage blockedMessage)
        {
            if (blockedMessage != null)
            {
                Message message = RawBlockedMessages.FirstOrDefault(m => m.Id.Equals(blockedMessage.Id));

                if (message != null && this.BlockedMessages.Contains(blockedMessage))
                {
                    // The position is read before Remove because it tells whether the thread's
                    // newest message, the one its row shows, is the one being deleted.
                    int index = this.BlockedMessages.IndexOf(blockedMessage);

                    this.BlockedMessages.Remove(blockedMessage);

                    // Only queued here. Storage is unchanged until DeleteMessageFromFile runs.
                    this.DeletedMessages.Add(message);

                    // The list is ordered newest first, so index 0 is the thread's newest message.
                    // When it goes, the next one is published as ReplacedMessage. If none are
                    // left, ReplacedMessage keeps whatever value it had. DeletedMessage stays the
                    // message the thread's row shows, the first one deleted since the last return:
                    // it is set only while no replacement is pending.
                    if (index == 0)
                    {
                        if (null == BlockedThreadsViewModel.ReplacedMessage)
                            BlockedThreadsViewModel.DeletedMessage = blockedMessage;
                        if (this.BlockedMessages.Count > 0)
                        {
                            BlockedThreadsViewModel.ReplacedMessage = this.BlockedMessages.ElementAt(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for an empty number or when the storage write fails. Otherwise it returns
        /// whether the notification succeeded, so true means the entry is in storage, in memory and
        /// reported.
        /// </summary>
        public Boolean TrustPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber)) 
            {
                return false;
            }

            //update the whitelist table
            List<WhitelistItem> addedWhitelistItems = new List<WhitelistItem>();
            // The number is normalized before it is stored, and the same normalized form is sent
            // in the notification.
            addedWhitelistItems.Add(new WhitelistItem { PhoneNumber = AppData.NormalizePhoneNumber(phoneNumber) });
            if (AppData.StorageAccessor.AddWhitelist(addedWhitelistItems))
            {
                // notify DC whitelist changed
                Boolean notifySucceeded = AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, true, AppData.NormalizePhoneNumber(phoneNumber));
                // update memory                 
                #region Notification

                this.WhitelistItems.Add(addedWhitelistItems[addedWhitelistItems.Count() - 1]);
                // If notifying fails, the entry just appended is taken off the end in memory and
                // out of storage again.
                if (notifySucceeded == false)
                {
                    // Removing the last element works only because the entry was just appended to
                    // the end of WhitelistItems.
                    this.WhitelistItems.RemoveAt(this.WhitelistItems.Count() - 1);
                    AppData.StorageAccessor.RemoveWhitelist(addedWhitelistItems);
                    // The local list is emptied after storage has used it for the removal, so
                    // nothing still refers to the failed entry.
                    addedWhitelistItems.RemoveAt(addedWhitelistItems.Count() - 1);
                }

                #endregion

                return notifySucceeded;
            }

            return false;
        }

        /// <summary>
        /// The number must not be null, because Equals is called on it directly. Sorting by date
        /// has no effect on the count.
        /// </summary>
        public int CountBlockedMessagesInThread(string phoneNumber)
        {
            if (this.RawBlockedMessages == null)
            {
                return 0;
            }

            // The EmptyPhoneNumber sentinel counts messages whose PhoneNumber is null or empty,
            // the same grouping LoadBlockedMessagesInThread uses.
            if (phoneNumber.Equals(SpamFilterConstants.EmptyPhoneNumber))
            {
                return this.RawBlockedMessages.OrderByDescending(m => m.DateTime)
                                              .Count(m => string.IsNullOrEmpty(m.PhoneNumber));
            }
            else
            {
                return this.RawBlockedMessages.OrderByDescending(m => m.DateTime)
                                              .Count(m => PhoneNumbersUtils.IsSameNumber(m.PhoneNumber, phoneNumber));
            }
        }

        /// <summary>
        /// Picks one of three filters. For a private number, messages are matched by id. For the
        /// empty sentinel, messages with no number are taken. Otherwise, messages are matched with
        /// IsSameNumber. Each filter sorts by the stored date, newest first.
        /// </summary>
        private void LoadBlockedMessagesInThread(string phoneNumber, string id)
        {
            IEnumerable<BlockedMessage> messages;
            IList<Message> rawBlockedMessages = RawBlockedMessages;
            if (rawBlockedMessages == null)
            {
                return;
            }

            if (PhoneNumbersUtils.IsPrivateNumber(phoneNumber))
            {
                // The stored DateTime is read as a count of UTC ticks and shown in local time. For
                // example, 864000000000 ticks is one day after 0001-01-01 UTC. HasBeenRead is
                // parsed with Convert.ToBoolean: "true" or "True" gives true, null gives false,
                // and other text such as "1" throws.
                messages = rawBlockedMessages.OrderByDescending(m => m.DateTime)
                                             .Where(message => message.Id.Equals(id))
                                             .Select(message => new BlockedMessage
                                                                    {
                                                                        Id = message.Id,
                                                                        BlockedDateTime =
                                                                            new DateTime(
                                                                            Convert.ToInt64(
                                                                                message.DateTime),
                                                                            DateTimeKind.Utc).
                                                                            ToLocalTime(),

                                                                        MobileNumber = new PhoneNumber
                                                                                           {
                                                                                               Number =
                                                                                                   message.
                                                                                                   PhoneNumber
                                                                                           },
                                                                        Text = message.Content,
                                                                        HasBeenRead =
                                                                            Convert.ToBoolean(
                                                                            message.HasBeenRead),
                                                                        BlockedBy = message.BlockedBy
                                                                    });
            }
            else
            {
                // EmptyPhoneNumber is compared as it stands. Messages whose PhoneNumber is null or
                // empty are grouped under it.
                if (phoneNumber.Equals(SpamFilterConstants.EmptyPhoneNumber))
                {
                    // Same projection as above, applied to messages with a null or empty
                    // PhoneNumber.
                    messages = rawBlockedMessages.OrderByDescending(m => m.DateTime)
                                                 .Where(message => string.IsNullOrEmpty(message.PhoneNumber))
                                                 .Select(message => new BlockedMessage
                                                                        {
                                                                            Id = message.Id,
                                                                            BlockedDateTime =
                                                                                new DateTime(
                                                                                Convert.ToInt64(
                                                                                    message.DateTime),
                                                                                DateTimeKind.Utc).
                                                                                ToLocalTime(),

                                                                            MobileNumber = new PhoneNumber
                                                                                               {
                                                                                                   Number =
                                                                                                       message.
                                                                                                       PhoneNumber
                                                                                               },
                                                                            Text = message.Content,
                                                                            HasBeenRead =
                                                                                Convert.ToBoolean(
                                                                                message.HasBeenRead),
                                                                            BlockedBy = message.BlockedBy
                                                                        });
                }
                else
                {
                    // Same projection as above, applied to messages whose number IsSameNumber
                    // matches.
                    messages = rawBlockedMessages.OrderByDescending(m => m.DateTime)
                                                 .Where(message => PhoneNumbersUtils.IsSameNumber(message.PhoneNumber, phoneNumber))
                                                 .Select(message => new BlockedMessage
                                                                        {
                                                                            Id = message.Id,
                                                                            BlockedDateTime =
                                                                                new DateTime(
                                                                                Convert.ToInt64(
                                                                                    message.DateTime),
                                                                                DateTimeKind.Utc).
                                                                                ToLocalTime(),

                                                                            MobileNumber = new PhoneNumber
                                                                                               {
                                                                                                   Number =
                                                                                                       message.
                                                                                                       PhoneNumber
                                                                                               },
                                                                            Text = message.Content,
                                                                            HasBeenRead =
                                                                                Convert.ToBoolean(
                                                                                message.HasBeenRead),
                                                                            BlockedBy = message.BlockedBy
                                                                        });
                }
            }

            // Collects raw copies of the messages being marked read, so storage is updated in one
            // call after the loop.
            List<Message> readMessages = new List<Message>();

            // The query is deferred and runs only here, once. The objects whose HasBeenRead is
            // changed are therefore the same ones added to BlockedMessages. Enumerating it a
            // second time would create fresh, unchanged objects.
            foreach (BlockedMessage msg in messages)
            {
                if (!msg.HasBeenRead)
                {
                    // The raw copy is taken before the in-memory flag is changed, and is then
                    // given the string "true", the form the stored HasBeenRead field uses.
                    Message readMessage = msg.ConvertToRawMessage();
                    readMessage.HasBeenRead = "true";
                    // update memory
                    msg.HasBeenRead = true;
                    // add for update storage in the end
                    readMessages.Add(readMessage);
                }

                this.BlockedMessages.Add(msg);
            }

            // Storage and the threads view are only touched when at least one message was unread.
            if (readMessages.Count() > 0)
            {
                AppData.StorageAccessor.SetBlockedMessageToRead(readMessages);
                // Tells BlockedThreadsViewModel which thread was read. When called through
                // LoadOldBlockedMessagesInThread, the id is null.
                BlockedThreadsViewModel.HasReadThreadId = id;
            }
        }

        //check number
        public bool InBlacklist(string number)
        {
            // Uses the same IsSameNumber overload with 7 as BlockNumber and UnblockNumber, so all
            // three agree on what counts as the same blacklisted number.
            if (this.BlacklistItems == null)
            {
                return false;
            }

            return this.BlacklistItems.Any(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
        }

        /// <summary>
        /// Remove the numbers collected in TmpBlacklistItems from storage
        /// </summary>
        private void RemoveBlacklistFromFile()
        {
            // Does nothing when the buffer is empty. Clearing after the write keeps the next flush
            // from removing the same items again.
            if (TmpBlacklistItems != null && TmpBlacklistItems.Count() > 0)
            {
                AppData.StorageAccessor.RemoveBlacklist(TmpBlacklistItems);
                TmpBlacklistItems.Clear();
            }
        }

        /// <summary>
        /// Add the numbers collected in TmpBlacklistItems to storage
        /// </summary>
        private void AddBlacklistToFile()
        {
            // Same flush pattern as RemoveBlacklistFromFile, but adding to storage.
            if (TmpBlacklistItems != null && TmpBlacklistItems.Count() > 0)
            {
                AppData.StorageAccessor.AddBlacklist(TmpBlacklistItems);
                TmpBlacklistItems.Clear();
            }
        }

        // add to blacklist
        public void BlockNumber(string number)
        {
            // update table immediately
            TmpBlacklistItems.Add(new BlacklistItem { PhoneNumber = number });
            // Storage is written first and unconditionally, with the number as given, not
            // normalized. Memory and the notification come after.
            AddBlacklistToFile();

            // update memory
            var blocked = BlacklistItems.FirstOrDefault(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number));
            // The in-memory list only gets the number if no matching entry already exists. This
            // keeps duplicates out of memory even though storage was written regardless.
            if (blocked == null)
            {
                this.BlacklistItems.Add(new BlacklistItem { PhoneNumber = number });
            }

            {
                // notify DC blacklist changed
                if (AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, true, PhoneNumbersUtils.RemovePhoneNumberSymbol(number)))
                {
                    // The whitelist is cleaned up only when the blacklist notification succeeded.
                    // Otherwise a number can end up on both lists.
                    if (IsNumberInWhitelist(number))
                    {
                        // remove from whitelist
                        List<WhitelistItem> removedWhitelistItems = new List<WhitelistItem>();
                        // The normalized form is used here because TrustPhoneNumber stores
                        // whitelist entries normalized.
                        removedWhitelistItems.Add(new WhitelistItem { PhoneNumber = AppData.NormalizePhoneNumber(number) });
                        AppData.StorageAccessor.RemoveWhitelist(removedWhitelistItems);
                        // The result of this notification is not checked. The in-memory whitelist
                        // is updated whether or not it succeeds.
                        AppData.RpcClient.NotifyBlacklistWhitelistChanged(false, false, AppData.NormalizePhoneNumber(number));
                        // update memory
                        var whitelistItem = WhitelistItems.FirstOrDefault(w => PhoneNumbersUtils.IsSameNumber(w.PhoneNumber, number));
                        // The in-memory entry is found with the two-argument IsSameNumber, the
                        // same comparison IsNumberInWhitelist uses.
                        if (whitelistItem != null)
                        {
                            this.WhitelistItems.Remove(whitelistItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the two-argument IsSameNumber, unlike the blacklist checks, and returns false when
        /// the whitelist could not be loaded.
        /// </summary>
        public bool IsNumberInWhitelist(string number)
        {
            if (WhitelistItems == null)
            {
                return false;
            }

            return this.WhitelistItems.Any(w => PhoneNumbersUtils.IsSameNumber(
                                          w.PhoneNumber, number));
        }

        // remove from blacklist
        public void UnblockNumber(string number)
        {
            // The search is repeated after each removal, so every matching entry goes, not only
            // the first. Each one triggers its own notification with the number as it was stored.
            // The removed items are then written to storage in one flush.
            if (this.BlacklistItems.Count != 0)
            {
                BlacklistItem matchingItem = null;
                while ((matchingItem = BlacklistItems.FirstOrDefault(b => PhoneNumbersUtils.IsSameNumber(7, b.PhoneNumber, number))) != null)
                {
                    this.TmpBlacklistItems.Add(matchingItem);

                    this.BlacklistItems.Remove(matchingItem);
                    // notify DC we unblocked number (this also removes number from filteringRules)
                    AppData.RpcClient.NotifyBlacklistWhitelistChanged(true, false, PhoneNumbersUtils.RemovePhoneNumberSymbol(matchingItem.PhoneNumber));
                }

                this.RemoveBlacklistFromFile();
            }
        }

        public void LoadOldBlockedMessagesInThread(string phoneNumber)
        {
            // The id is null here, so any thread read during this load sets HasReadThreadId to
            // null. IsDataLoaded is not changed.
            this.LoadBlockedMessagesInThread(phoneNumber, null);            
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot make the call run on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
