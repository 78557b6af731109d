// Stand-in for the phone's call and SMS filtering service (RpcClientPrt.RpcClient): keeps the app's rules in the
// phone folder, filters the calls and SMS the phone folder holds and records the blocked ones in the app's store;
// new blocked ones raise a toast and the main tile's count when the app has turned those settings on; reading them lowers the count.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Phone.Shell;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.Win32Prt;
using PhoneStandIn;

namespace Nokia.SpamFilter.RpcClientPrt
{
    public class RpcClient
    {
        // BlockedBy values: the app treats any value holding "bl" as a block-list block.
        public const string ByBlacklist = "blacklist";
        public const string ByPrivate = "private";
        public const string ByKeyword = "3rd";
        public const string ByAllowlist = "allowlist";

        private const string Blacklist = "service/blacklist.txt";
        private const string Whitelist = "service/whitelist.txt";
        private const string Allowlist = "service/allowlist.txt";
        private const string Settings = "service/settings.txt";
        private const string Schedule = "service/schedule.txt";
        private const string Counts = "service/counts.txt";
        private const string Keywords = "service/keywords.txt";

        private static readonly RpcClient _instance = new RpcClient();
        private bool _connected;

        public static RpcClient Instance()
        {
            return _instance;
        }

        public void Connect()
        {
            _connected = true;
        }

        public void Disconnect()
        {
            _connected = false;
        }

        /// <summary>phone.txt ServiceVersion=major.minor; a phone without it runs service 1.0.</summary>
        public VersionInfo GetRpcInterfaceVersionEx()
        {
            Check();
            var parts = (Device.Setting("ServiceVersion") ?? "1.0").Split('.');
            return new VersionInfo { Major = int.Parse(parts[0]), Minor = parts.Length > 1 ? int.Parse(parts[1]) : 0 };
        }

        #region Rules

        public bool NotifyBlacklistWhitelistChanged(bool isBlacklist, bool isAdd, string numbers)
        {
            Check();
            return ChangeList(isBlacklist ? Blacklist : Whitelist, isAdd, numbers);
        }

        public bool NotifyAllowlistChanged(bool isAdd, string numbers)
        {
            Check();
            return ChangeList(Allowlist, isAdd, numbers);
        }

        public bool SetBoolSetting(int settingItem, bool value)
        {
            Check();
            if (settingItem < 0 || settingItem >= Setting.SettingsKeyStr.Length) return false;
            var values = ReadValues(Settings);
            values[Setting.SettingsKeyStr[settingItem]] = value.ToString();
            WriteValues(Settings, values);
            return true;
        }

        /// <summary>times is "startTicks;endTicks", local clock ticks of DateTimeOffset.</summary>
        public bool NotifyScheduleChanged(bool enableAllowList, bool enableSchedule, bool recurrence, string times)
        {
            Check();
            var parts = (times ?? "").Split(';');
            long start, end;
            if (parts.Length != 2 || !long.TryParse(parts[0], out start) || !long.TryParse(parts[1], out end)) return false;
            WriteValues(Schedule, new Dictionary<string, string>
            {
                { "allowList", enableAllowList.ToString() }, { "schedule", enableSchedule.ToString() },
                { "recurrence", recurrence.ToString() }, { "start", start.ToString() }, { "end", end.ToString() }
            });
            return true;
        }

        /// <summary>Takes the keyword list of the phone folder again.</summary>
        public void StartManully3rdUpdateEngine()
        {
            Check();
            TakeKeywords();
        }

        private static void TakeKeywords()
        {
            Directory.CreateDirectory(Device.PathOf("service"));
            File.WriteAllLines(Device.PathOf(Keywords), Device.ReadLines("keywords.txt"));
        }

        #endregion

        #region Filtering

        public bool PrepareToReadBlockedCall()
        {
            Check();
            var blocked = new List<Call>();
            // Calls are judged here, when the app asks to read them, by the rules and schedule in
            // force now, whereas a phone's filter decides as each call arrives, so a rule changed
            // in between changes the result.
            foreach (var line in TakeNew("calls.txt", "CallsHandled"))
            {
                string by = BlockedBy(line.Item2, null, line.Item1);
                if (by == null) continue;
                blocked.Add(new Call
                {
                    PhoneNumber = line.Item2,
                    DateTime = line.Item1.ToUniversalTime().Ticks.ToString(),
                    BlockedBy = by,
                    Type = IsWithheld(line.Item2) ? Call.PhoneNumberType.Private : Call.PhoneNumberType.Normal
                });
            }
            var store = new StorageAccessor();
            if (blocked.Count > 0)
            {
                store.AddBlockedCalls(blocked);
                AddCount("NewBlockedCalls", blocked.Count);
                ShowNewBlocked("Blocked calls", blocked.Count, "nokiaspamfilter:BlockedCall");
            }
            // new ones recorded, now or earlier, that the app has not read yet
            return store.IsHasNewBlockedCall();
        }

        public bool PrepareToReadBlockedMessage()
        {
            Check();
            var blocked = new List<Message>();
            foreach (var line in TakeNew("sms.txt", "SmsHandled"))
            {
                string by = BlockedBy(line.Item2, line.Item3 ?? "", line.Item1);
                if (by == null) continue;
                blocked.Add(new Message
                {
                    PhoneNumber = line.Item2,
                    DateTime = line.Item1.ToUniversalTime().Ticks.ToString(),
                    Content = line.Item3 ?? "",
                    HasBeenRead = "false",
                    BlockedBy = by,
                    Type = IsWithheld(line.Item2) ? Call.PhoneNumberType.Private : Call.PhoneNumberType.Normal
                });
            }
            var store = new StorageAccessor();
            if (blocked.Count > 0)
            {
                store.AddBlockedMessages(blocked);
                AddCount("NewBlockedMessages", blocked.Count);
                ShowNewBlocked("Blocked SMS", blocked.Count, "nokiaspamfilter:BlockedMessage");
            }
            return store.IsHasNewBlockedMessage();
        }

        public int GetNewBlockedCallCount()
        {
            Check();
            return Count("NewBlockedCalls");
        }

        public int GetNewBlockedMessageCount()
        {
            Check();
            return Count("NewBlockedMessages");
        }

        public void ResetNewBlockedCallCount()
        {
            Check();
            SetCount("NewBlockedCalls", 0);
            UpdateTileCount(ReadValues(Settings));
        }

        public void ResetNewBlockedMessageCount()
        {
            Check();
            SetCount("NewBlockedMessages", 0);
            UpdateTileCount(ReadValues(Settings));
        }

        /// <summary>
        /// New blocked items as the app's settings at the service ask: a toast linking to their list, and the
        /// main tile's count updated (new blocked calls plus messages, at most 99, as the app creates it).
        /// </summary>
        private static void ShowNewBlocked(string title, int count, string link)
        {
            var settings = ReadValues(Settings);
            if (IsOn(settings, Setting.SettingItem.NotifyOnIncomingMsg))
                CWin32Prt.ShowToast(Guid.Empty, title, count + " new", link);
            UpdateTileCount(settings);
        }

        /// <summary>With the live tile on, the main tile's count shows what is still new; none left clears it.</summary>
        private static void UpdateTileCount(Dictionary<string, string> settings)
        {
            if (!IsOn(settings, Setting.SettingItem.LiveTile)) return;
            var tile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString == "/Views/MainPage.xaml");
            if (tile != null)
                tile.Update(new StandardTileData { Count = Math.Min(Count("NewBlockedCalls") + Count("NewBlockedMessages"), 99) });
        }

        /// <summary>Why the rules block a call (text null) or an SMS, or null when it passes.</summary>
        private static string BlockedBy(string number, string text, DateTime time)
        {
            var settings = ReadValues(Settings);
            bool withheld = IsWithheld(number);
            if (!withheld && IsOn(settings, Setting.SettingItem.BlacklistFilter)
                && ReadList(Blacklist).Any(n => PhoneNumbersUtils.IsSameNumber(7, n, number)))
                return ByBlacklist;
            if (withheld && IsOn(settings, Setting.SettingItem.Private))
                return ByPrivate;
            if (AllowlistActive(time) && (withheld || !ReadList(Allowlist).Any(n => PhoneNumbersUtils.IsSameNumber(n, number))))
                return ByAllowlist;
            if (text != null && IsOn(settings, Setting.SettingItem.KeywordsFilter)
                && (withheld || !ReadList(Whitelist).Any(n => PhoneNumbersUtils.IsSameNumber(n, number)))
                && KeywordList().Any(k => text.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0))
                return ByKeyword;
            return null;
        }

        /// <summary>The allow list is on, and the schedule (if on) holds the time: a window, or times of day when recurring.</summary>
        private static bool AllowlistActive(DateTime time)
        {
            var schedule = ReadValues(Schedule);
            if (!Flag(schedule, "allowList")) return false;
            if (!Flag(schedule, "schedule")) return true;
            var start = new DateTime(long.Parse(schedule["start"]));
            var end = new DateTime(long.Parse(schedule["end"]));
            if (!Flag(schedule, "recurrence")) return start <= time && time < end;
            var t = time.TimeOfDay;
            return start.TimeOfDay <= end.TimeOfDay
                ? start.TimeOfDay <= t && t < end.TimeOfDay
                : t >= start.TimeOfDay || t < end.TimeOfDay;
        }

        /// <summary>The lines of calls.txt or sms.txt not handled yet (time, number, text), marked handled.</summary>
        private static List<Tuple<DateTime, string, string>> TakeNew(string file, string handledKey)
        {
            var lines = Device.ReadLines(file);
            int handled = Math.Min(Count(handledKey), lines.Length);
            var taken = new List<Tuple<DateTime, string, string>>();
            foreach (var line in lines.Skip(handled))
            {
                var parts = line.Split(new[] { '\t' }, 3);
                DateTime time;
                if (!DateTime.TryParseExact(parts[0].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeLocal, out time)) continue;
                taken.Add(Tuple.Create(time, parts.Length > 1 ? parts[1].Trim() : "", parts.Length > 2 ? parts[2] : null));
            }
            SetCount(handledKey, lines.Length);
            return taken;
        }

        private static bool IsWithheld(string number)
        {
            return PhoneNumbersUtils.IsPrivateNumber(number);
        }

        private static IEnumerable<string> KeywordList()
        {
            if (!File.Exists(Device.PathOf(Keywords))) TakeKeywords();
            return ReadList(Keywords);
        }

        #endregion

        #region Lookups

        public string GetRegionInfo(string number)
        {
            Check();
            var entry = Lookup(number);
            return entry == null ? "" : entry[1];
        }

        public string GetOperatorName(string number)
        {
            Check();
            var entry = Lookup(number);
            return entry == null || entry.Length < 3 ? "" : entry[2];
        }

        /// <summary>The prefixes.txt row (prefix, region, operator) whose prefix is the longest start of the number.</summary>
        private static string[] Lookup(string number)
        {
            string digits = Digits(number);
            return Device.ReadLines("prefixes.txt")
                .Select(l => l.Split('\t').Select(p => p.Trim()).ToArray())
                .Where(p => p.Length > 1 && Digits(p[0]).Length > 0 && digits.StartsWith(Digits(p[0]), StringComparison.Ordinal))
                .OrderByDescending(p => Digits(p[0]).Length)
                .FirstOrDefault();
        }

        private static string Digits(string number)
        {
            return new string((number ?? "").Where(c => char.IsDigit(c) || c == '+').ToArray());
        }

        #endregion

        #region Service files

        private void Check()
        {
            if (!_connected) throw new InvalidOperationException("The filtering service is not connected.");
        }

        private static bool ChangeList(string file, bool isAdd, string numbers)
        {
            var given = (numbers ?? "").Split(';').Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
            if (given.Count == 0) return false;
            Func<string, string, bool> same = file == Blacklist
                ? (a, b) => PhoneNumbersUtils.IsSameNumber(7, a, b)
                : (Func<string, string, bool>)PhoneNumbersUtils.IsSameNumber;
            var entries = ReadList(file).ToList();
            if (isAdd) entries.AddRange(given.Where(n => !entries.Any(o => same(o, n))).Distinct());
            else entries.RemoveAll(o => given.Any(n => same(o, n)));
            Directory.CreateDirectory(Device.PathOf("service"));
            File.WriteAllLines(Device.PathOf(file), entries);
            return true;
        }

        private static IEnumerable<string> ReadList(string file)
        {
            return Device.ReadLines(file).Select(l => l.Trim()).Where(l => l.Length > 0);
        }

        private static Dictionary<string, string> ReadValues(string file)
        {
            var values = new Dictionary<string, string>();
            foreach (var line in Device.ReadLines(file))
            {
                int i = line.IndexOf('=');
                if (i > 0) values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return values;
        }

        private static void WriteValues(string file, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Device.PathOf("service"));
            File.WriteAllLines(Device.PathOf(file), values.Select(v => v.Key + "=" + v.Value));
        }

        private static bool Flag(Dictionary<string, string> values, string key)
        {
            string value;
            bool enabled;
            return values.TryGetValue(key, out value) && bool.TryParse(value, out enabled) && enabled;
        }

        /// <summary>
        /// The block-list filter is on until the app turns it off, as the app's first-start
        /// defaults assume; every other setting is off until the app turns it on.
        /// </summary>
        private static bool IsOn(Dictionary<string, string> settings, Setting.SettingItem item)
        {
            string key = Setting.SettingsKeyStr[(int)item];
            return item == Setting.SettingItem.BlacklistFilter && !settings.ContainsKey(key) || Flag(settings, key);
        }

        private static int Count(string key)
        {
            string value;
            return ReadValues(Counts).TryGetValue(key, out value) ? int.Parse(value) : 0;
        }

        private static void AddCount(string key, int by)
        {
            SetCount(key, Count(key) + by);
        }

        private static void SetCount(string key, int value)
        {
            var values = ReadValues(Counts);
            values[key] = value.ToString();
            WriteValues(Counts, values);
        }

        #endregion
    }
}
