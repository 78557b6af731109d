/*
 * Unit tests of the data layer without the UI: phone number comparison and cleaning, the date
 * extensions, and StorageAccessor's blocked items, settings and lists. The constructor points
 * Device.Folder at a new temporary folder and resets the static HasUnreadMsg, and Dispose deletes
 * the folder, so each test starts from an empty store. The last test builds a second accessor to
 * show that data is read back from that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using PhoneStandIn;
using Xunit;

// The app, its data layer and the phone stand-in keep static state: no test runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpamFilter.Tests
{
    public class DataAccessTests : IDisposable
    {
        private readonly StorageAccessor _storage = new StorageAccessor();

        public DataAccessTests()
        {
            Device.Folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            StorageAccessor.HasUnreadMsg = false;
        }

        public void Dispose()
        {
            Directory.Delete(Device.Folder, true);
        }

        [Fact]
        public void NumberRules()
        {
            // Symbols are ignored, and a leading plus and a leading 00 compare alike; strings
            // without digits never match each other.
            Assert.True(PhoneNumbersUtils.IsSameNumber("+1 (555) 123-4567", "0015551234567"));
            Assert.False(PhoneNumbersUtils.IsSameNumber("5551234567", "5551234568"));
            Assert.False(PhoneNumbersUtils.IsSameNumber("private", "unknown"));
            // The overload with the leading 7 accepts this pair while the two-argument form
            // rejects it, and it still rejects a short number against the same digits behind a 0.
            Assert.True(PhoneNumbersUtils.IsSameNumber(7, "+86 10 123-4567", "0101234567"));
            Assert.False(PhoneNumbersUtils.IsSameNumber("+86 10 123-4567", "0101234567"));
            Assert.False(PhoneNumbersUtils.IsSameNumber(7, "123", "0123"));

            // Keeps the leading plus and the digits; null passes through, and the list form maps
            // each item, keeping null entries in place.
            Assert.Equal("+15551234567", PhoneNumbersUtils.RemovePhoneNumberSymbol("+1 (555) 123-4567"));
            Assert.Null(PhoneNumbersUtils.RemovePhoneNumberSymbol(null));
            Assert.Equal(new[] { "123", null }, PhoneNumbersUtils.RemovePhoneNumbersSymbol(new List<string> { "1-2.3", null }));

            Assert.True(PhoneNumbersUtils.IsPrivateNumber(null));
            Assert.True(PhoneNumbersUtils.IsPrivateNumber(""));
            // Null, empty and the word Private all count as withheld.
            Assert.True(PhoneNumbersUtils.IsPrivateNumber("Private"));
            Assert.False(PhoneNumbersUtils.IsPrivateNumber("5551234"));
        }

        [Fact]
        public void TimeLabels()
        {
            Assert.True(DateTime.Now.WithinToday());
            Assert.False(DateTime.Now.AddDays(-1).WithinToday());
            // Six days back is within the week, seven is not.
            Assert.True(DateTime.Now.AddDays(-6).WithinWeek());
            Assert.False(DateTime.Now.AddDays(-7).WithinWeek());
        }

        [Fact]
        public void NewBlockedItemsAreThoseSinceTheLastRead()
        {
            // Ids are numbered from "1" as strings, and an empty number is stored like any other.
            _storage.AddBlockedCalls(new List<Call> { new Call { PhoneNumber = "111" }, new Call { PhoneNumber = "" } });
            Assert.True(_storage.IsHasNewBlockedCall());
            // Reading the new items also marks them seen, so the next read is empty and
            // IsHasNewBlockedCall turns false; the next add continues at "3".
            Assert.Equal(new[] { "1", "2" }, _storage.GetNewAddedBlockedCalls().Select(c => c.Id));
            Assert.False(_storage.IsHasNewBlockedCall());
            Assert.Empty(_storage.GetNewAddedBlockedCalls());
            _storage.AddBlockedCalls(new List<Call> { new Call { PhoneNumber = "333", Type = Call.PhoneNumberType.Unknown } });
            Assert.Equal("3", _storage.GetNewAddedBlockedCalls().Single().Id);
            Assert.Equal(3, _storage.GetAllBlockedCalls().Count);

            // Tabs and newlines in the content must survive storage; adding a message sets the
            // static HasUnreadMsg and stores the message unread.
            _storage.AddBlockedMessages(new List<Message> { new Message { PhoneNumber = "111", Content = "a\tb\nc" } });
            Assert.True(StorageAccessor.HasUnreadMsg);
            Assert.True(_storage.IsHasNewBlockedMessage());
            var message = _storage.GetNewAddedBlockedMessages().Single();
            Assert.Equal("a\tb\nc", message.Content);
            Assert.Equal("false", message.HasBeenRead);
            Assert.Empty(_storage.GetNewAddedBlockedMessages());
        }

        [Fact]
        public void RemoveBlockedNullRemovesAll()
        {
            _storage.AddBlockedCalls(new List<Call> { new Call(), new Call() });
            _storage.AddBlockedMessages(new List<Message> { new Message(), new Message() });
            // Removal matches by Id only; passing null instead removes every item.
            _storage.RemoveBlockedCall(new List<Call> { new Call { Id = "1" } });
            _storage.RemoveBlockedMessage(new List<Message> { new Message { Id = "2" } });
            Assert.Equal("2", _storage.GetAllBlockedCalls().Single().Id);
            Assert.Equal("1", _storage.GetAllBlockedMessages().Single().Id);

            _storage.RemoveBlockedCall(null);
            _storage.RemoveBlockedMessage(null);
            Assert.Empty(_storage.GetAllBlockedCalls());
            Assert.Empty(_storage.GetAllBlockedMessages());
        }

        [Fact]
        public void SettingsComeBackTyped()
        {
            _storage.SetSettingValue(new Setting { SettingName = Setting.SettingItem.Private, SettingValue = "true" });
            _storage.SetAllSettings(
                new List<Setting.SettingItem> { Setting.SettingItem.FirstLunchCompleted, Setting.SettingItem.LiveTile, Setting.SettingItem.ScheduleStartTime },
                new List<object> { true, false, "636000000000000000" });

            // GetAllSettings keys values by the names in SettingsKeyStr and returns flags boxed as
            // bool, so the casts fail if a flag comes back as text; CheckSmsPublicCache was never
            // set yet reads as true.
            var settings = _storage.GetAllSettings();
            Assert.True((bool)settings[Setting.SettingsKeyStr[4]]);
            Assert.True((bool)settings[Setting.SettingsKeyStr[8]]);
            Assert.True((bool)settings[Setting.SettingsKeyStr[(int)Setting.SettingItem.CheckSmsPublicCache]]);
            Assert.False((bool)settings[Setting.SettingsKeyStr[(int)Setting.SettingItem.LiveTileCheckBox]]);
            // A setting that is not a flag, such as ScheduleStartTime, comes back as the string
            // given.
            Assert.Equal("636000000000000000", settings["ScheduleStartTime"]);
        }

        [Fact]
        public void DataPersistsAcrossAccessors()
        {
            _storage.AddBlacklist(new List<BlacklistItem> { new BlacklistItem { PhoneNumber = "5551234567" } });
            Assert.True(_storage.AddWhitelist(new List<WhitelistItem> { new WhitelistItem { PhoneNumber = "+44 20 7946 0000" } }));
            // The same number written with 00 instead of plus counts as a duplicate, so nothing is
            // added and false comes back.
            Assert.False(_storage.AddWhitelist(new List<WhitelistItem> { new WhitelistItem { PhoneNumber = "00442079460000" } }));
            _storage.AddAllowlist(new List<AllowListItem> { new AllowListItem { PhoneNumber = "777" }, new AllowListItem { PhoneNumber = "888" } });
            // Removal matches numbers regardless of the dashes.
            _storage.RemoveAllowlist(new List<AllowListItem> { new AllowListItem { PhoneNumber = "7-7-7" } });
            _storage.AddBlockedMessages(new List<Message> { new Message { PhoneNumber = "5551234567" } });
            _storage.SetBlockedMessageToRead(new List<Message> { new Message { Id = "1", HasBeenRead = "true" } });

            // A fresh accessor must find everything above, which holds only if each change was
            // written to the folder.
            var again = new StorageAccessor();
            Assert.True(again.InBlacklist("555-123-4567"));
            Assert.False(again.InBlacklist("1231234567"));
            // InBlacklistMDTM matches a number that InBlacklist rejects.
            Assert.True(again.InBlacklistMDTM("1231234567"));
            Assert.True(again.InWhitelist("+442079460000"));
            Assert.Equal(1, again.GetBlacklistCount());
            Assert.Equal("888", again.GetAllAllowlist().Single().PhoneNumber);
            Assert.Equal("true", again.GetAllBlockedMessages().Single().HasBeenRead);
        }
    }
}
