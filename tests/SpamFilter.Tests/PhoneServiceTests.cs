/*
 * Checks RpcClient's filtering against plain files in a per-test Device.Folder: calls.txt and
 * sms.txt hold incoming traffic, keywords.txt and prefixes.txt feed the keyword and region
 * lookups, phone.txt holds host settings and toasts.txt receives toasts. Settings and lists are
 * pushed through RpcClient calls. PrepareToReadBlockedCall or PrepareToReadBlockedMessage then
 * scans the lines not yet seen, stores the blocked ones through the data layer and returns whether
 * any were new. The Calls and Messages helpers then take the new items from StorageAccessor, so
 * each later check sees only lines written after it.
 */
using System;
using System.IO;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.RpcClientPrt;
using Nokia.SpamFilter.Win32Prt;
using PhoneStandIn;
using Xunit;

namespace SpamFilter.Tests
{
    public class PhoneServiceTests : IDisposable
    {
        private const string Blocked = "13800000001";
        private const string Unknown = "13900000002";
        private const string Trusted = "13700000003";

        /// <summary>
        /// RpcClient.Instance hands back a shared object, so the constructor connects it again for
        /// every test.
        /// </summary>
        private readonly RpcClient _rpc;

        public PhoneServiceTests()
        {
            Device.Folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            _rpc = RpcClient.Instance();
            _rpc.Connect();
        }

        public void Dispose()
        {
            Directory.Delete(Device.Folder, true);
        }

        private static void Write(string file, params string[] lines)
        {
            File.AppendAllLines(Device.PathOf(file), lines);
        }

        private static Call[] StoredCalls()
        {
            return new StorageAccessor().GetAllBlockedCalls().ToArray();
        }

        private static Message[] StoredMessages()
        {
            return new StorageAccessor().GetAllBlockedMessages().ToArray();
        }

        /// <summary>Prepares as the app does, then reads the new ones as the app does.</summary>
        private bool Calls()
        {
            bool answer = _rpc.PrepareToReadBlockedCall();
            new StorageAccessor().GetNewAddedBlockedCalls();
            return answer;
        }

        private bool Messages()
        {
            // Same as Calls, for messages.
            bool answer = _rpc.PrepareToReadBlockedMessage();
            new StorageAccessor().GetNewAddedBlockedMessages();
            return answer;
        }

        [Fact]
        public void BlockListBlocksItsNumbersOnlyWhileTheFilterIsOn()
        {
            // An empty number list and an unknown setting id are both refused with false; lists
            // are sent as numbers joined by semicolons.
            Assert.False(_rpc.NotifyBlacklistWhitelistChanged(true, true, ""));
            Assert.False(_rpc.SetBoolSetting(-1, true));
            Assert.True(_rpc.NotifyBlacklistWhitelistChanged(true, true, Blocked + ";" + "13600000009"));
            Assert.True(_rpc.SetBoolSetting((int)Setting.SettingItem.BlacklistFilter, true));
            Write("calls.txt", "2024-05-01 10:00:00\t" + Blocked, "2024-05-01 10:05:00\t" + Unknown);
            Write("sms.txt", "2024-05-01 10:06:00\t" + Blocked + "\thello");

            Assert.True(Calls());
            Assert.True(Messages());
            var call = Assert.Single(StoredCalls());
            Assert.Equal(Blocked, call.PhoneNumber);
            Assert.Contains("bl", call.BlockedBy);
            // The call time is stored as the UTC ticks of the logged local time, written as a
            // decimal string.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Local).ToUniversalTime().Ticks.ToString(), call.DateTime);
            Assert.Contains("bl", Assert.Single(StoredMessages()).BlockedBy);
            // Lines already scanned are not blocked again, so with no new traffic the answer is
            // false.
            Assert.False(Calls()); // nothing new

            _rpc.SetBoolSetting((int)Setting.SettingItem.BlacklistFilter, false);
            Write("calls.txt", "2024-05-01 11:00:00\t" + Blocked);
            // With the filter off the new call passes, and it is not picked up later once the
            // filter is back on.
            Assert.False(Calls());

            _rpc.SetBoolSetting((int)Setting.SettingItem.BlacklistFilter, true);
            // This call with the second flag false lets the number through afterwards, so the
            // store keeps its single call.
            _rpc.NotifyBlacklistWhitelistChanged(true, false, Blocked);
            Write("calls.txt", "2024-05-01 12:00:00\t" + Blocked);
            Assert.False(Calls());
            Assert.Single(StoredCalls());
        }

        [Fact]
        public void WithheldNumbersAreBlockedWhileThatSettingIsOn()
        {
            // An empty number field is a withheld caller; it passes until the Private setting is
            // on, and the earlier line stays unblocked.
            Write("calls.txt", "2024-05-01 10:00:00\t");
            Assert.False(Calls());

            _rpc.SetBoolSetting((int)Setting.SettingItem.Private, true);
            Write("calls.txt", "2024-05-01 10:10:00\t");
            Assert.True(Calls());
            var call = Assert.Single(StoredCalls());
            Assert.Equal(RpcClient.ByPrivate, call.BlockedBy);
            Assert.Equal(Call.PhoneNumberType.Private, call.Type);
        }

        [Fact]
        public void KeywordsBlockSmsExceptFromTrustedNumbers()
        {
            // Keyword matching ignores case, a number on the whitelist is exempt, and a message
            // without a keyword passes.
            Write("keywords.txt", "prize");
            _rpc.SetBoolSetting((int)Setting.SettingItem.KeywordsFilter, true);
            _rpc.NotifyBlacklistWhitelistChanged(false, true, Trusted);
            Write("sms.txt",
                "2024-05-01 10:00:00\t" + Unknown + "\tYou won a PRIZE",
                "2024-05-01 10:01:00\t" + Trusted + "\tYour prize",
                "2024-05-01 10:02:00\t" + Unknown + "\tsee you at lunch");

            Assert.True(Messages());
            var message = Assert.Single(StoredMessages());
            Assert.Equal(Unknown, message.PhoneNumber);
            Assert.Equal("You won a PRIZE", message.Content);
            Assert.Equal(RpcClient.ByKeyword, message.BlockedBy);
            Assert.Equal("false", message.HasBeenRead);

            // A new keyword counts only once the keyword list is read again.
            Write("keywords.txt", "lunch");
            Write("sms.txt", "2024-05-01 11:00:00\t" + Unknown + "\tlunch?");
            Assert.False(Messages());
            _rpc.StartManully3rdUpdateEngine();
            Write("sms.txt", "2024-05-01 11:01:00\t" + Unknown + "\tlunch!");
            Assert.True(Messages());

            _rpc.SetBoolSetting((int)Setting.SettingItem.KeywordsFilter, false);
            Write("sms.txt", "2024-05-01 12:00:00\t" + Unknown + "\tprize");
            Assert.False(Messages());
        }

        [Fact]
        public void AllowListLetsOnlyAllowedNumbersThroughWithinItsSchedule()
        {
            // Schedules are start and end ticks joined by a semicolon; the clock-time form is
            // refused.
            _rpc.NotifyAllowlistChanged(true, Trusted);
            long start = new DateTimeOffset(2024, 5, 1, 22, 0, 0, TimeSpan.Zero).Ticks;
            long end = new DateTimeOffset(2024, 5, 2, 6, 0, 0, TimeSpan.Zero).Ticks;
            Assert.False(_rpc.NotifyScheduleChanged(true, true, true, "22:00-06:00"));
            Assert.True(_rpc.NotifyScheduleChanged(true, true, true, start + ";" + end));
            // With recurrence the window also applies on later days: the unknown number is blocked
            // at night, the allowed one passes, and the midday call passes.
            Write("calls.txt",
                "2024-06-10 23:00:00\t" + Unknown,
                "2024-06-10 23:30:00\t" + Trusted,
                "2024-06-11 12:00:00\t" + Unknown);
            Assert.True(Calls());
            var call = Assert.Single(StoredCalls());
            Assert.Equal(RpcClient.ByAllowlist, call.BlockedBy);
            Assert.Equal(new DateTime(2024, 6, 10, 23, 0, 0, DateTimeKind.Local).ToUniversalTime().Ticks.ToString(), call.DateTime);

            // Without recurrence the schedule is one window; without schedule the list holds always.
            _rpc.NotifyScheduleChanged(true, true, false, start + ";" + end);
            Write("calls.txt", "2024-06-10 23:00:00\t" + Unknown);
            Assert.False(Calls());
            _rpc.NotifyScheduleChanged(true, false, false, start + ";" + end);
            Write("calls.txt", "2024-06-11 12:00:00\t" + Unknown, "2024-06-11 12:01:00\t" + Trusted);
            Assert.True(Calls());
            Assert.Equal(2, StoredCalls().Length);
            // Passing false removes the number from the allow list, so its next call is blocked.
            _rpc.NotifyAllowlistChanged(false, Trusted);
            Write("calls.txt", "2024-06-11 13:00:00\t" + Trusted);
            Assert.True(Calls());
        }

        [Fact]
        public void NewBlockedCountsGrowUntilReset()
        {
            _rpc.NotifyBlacklistWhitelistChanged(true, true, Blocked);
            _rpc.SetBoolSetting((int)Setting.SettingItem.BlacklistFilter, true);
            Write("calls.txt", "2024-05-01 10:00:00\t" + Blocked, "2024-05-01 10:01:00\t" + Blocked);
            Write("sms.txt", "2024-05-01 10:02:00\t" + Blocked + "\thi");
            // The counts add up across scans, and each reset clears only its own count.
            _rpc.PrepareToReadBlockedCall();
            _rpc.PrepareToReadBlockedMessage();
            Assert.Equal(2, _rpc.GetNewBlockedCallCount());
            Assert.Equal(1, _rpc.GetNewBlockedMessageCount());

            _rpc.ResetNewBlockedCallCount();
            Assert.Equal(0, _rpc.GetNewBlockedCallCount());
            Assert.Equal(1, _rpc.GetNewBlockedMessageCount());
            Write("calls.txt", "2024-05-01 11:00:00\t" + Blocked);
            _rpc.PrepareToReadBlockedCall();
            Assert.Equal(1, _rpc.GetNewBlockedCallCount());
            _rpc.ResetNewBlockedMessageCount();
            Assert.Equal(0, _rpc.GetNewBlockedMessageCount());
        }

        [Fact]
        public void RegionAndOperatorComeFromTheLongestPrefix()
        {
            // Lines are prefix, region and operator separated by tabs; symbols in the number are
            // ignored, the longest matching prefix wins, and no match gives an empty string.
            Write("prefixes.txt", "+86\tChina\tCarrier A", "+86138\tBeijing\tCarrier B");
            Assert.Equal("Beijing", _rpc.GetRegionInfo("+86 138-0000-0001"));
            Assert.Equal("Carrier B", _rpc.GetOperatorName("+86 138-0000-0001"));
            Assert.Equal("China", _rpc.GetRegionInfo("+8610123456"));
            Assert.Equal("", _rpc.GetRegionInfo("+1555123"));
            Assert.Equal("", _rpc.GetOperatorName("+1555123"));
        }

        [Fact]
        public void HostSettingsAndToastsGoThroughThePhoneFolder()
        {
            // Without phone.txt the interface version's major part is 1 and the China flag is
            // false; the file's ServiceVersion and ChinaVariant entries override both.
            Assert.Equal(1, _rpc.GetRpcInterfaceVersionEx().Major);
            Assert.False(CWin32Prt.IsChinaVariant());
            Write("phone.txt", "ServiceVersion=0.0", "ChinaVariant=true");
            var version = _rpc.GetRpcInterfaceVersionEx();
            Assert.Equal(0, version.Major + version.Minor);
            Assert.True(CWin32Prt.IsChinaVariant());

            // A toast is appended to toasts.txt as its three text fields joined by tabs and is
            // also reported through Device.Reports.
            CWin32Prt.ShowToast(Guid.Empty, "Number trusted", "", "");
            Assert.Equal("Number trusted\t\t", Assert.Single(File.ReadAllLines(Device.PathOf("toasts.txt"))));
            Assert.Equal("toast: Number trusted", Device.Reports.Last());
        }
    }
}
