using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;

namespace Nokia.SpamFilter.DataAccess
{
    /// <summary>
    /// Reads and writes the app's lists, blocked calls and messages and settings in the app's
    /// isolated store: one text file per table, one tab-separated row per line. The store is opened
    /// per operation, so nothing is cached between calls.
    /// </summary>
    public class StorageAccessor
    {
        private const string BlacklistFile = "Blacklist.txt";
        private const string WhitelistFile = "Whitelist.txt";
        private const string AllowlistFile = "Allowlist.txt";
        private const string CallsFile = "BlockedCalls.txt";
        private const string MessagesFile = "BlockedMessages.txt";
        private const string SettingsFile = "Settings.txt";

        /// <summary>
        /// Set when blocked messages are recorded; the UI clears it once it has shown them.
        /// </summary>
        public static bool HasUnreadMsg { get; set; }

        #region Number lists

        public IList<BlacklistItem> GetAllBlacklist()
        {
            return ReadNumbers(BlacklistFile).Select(n => new BlacklistItem { PhoneNumber = n }).ToList();
        }

        public IList<WhitelistItem> GetAllWhitelist()
        {
            return ReadNumbers(WhitelistFile).Select(n => new WhitelistItem { PhoneNumber = n }).ToList();
        }

        public IList<AllowListItem> GetAllAllowlist()
        {
            return ReadNumbers(AllowlistFile).Select(n => new AllowListItem { PhoneNumber = n }).ToList();
        }

        public void AddBlacklist(IList<BlacklistItem> items)
        {
            if (items != null) AddNumbers(BlacklistFile, items.Select(i => i.PhoneNumber));
        }

        public void RemoveBlacklist(IList<BlacklistItem> items)
        {
            if (items != null) RemoveNumbers(BlacklistFile, items.Select(i => i.PhoneNumber));
        }

        /// <summary>
        /// True when at least one number was not yet trusted and is now stored.
        /// </summary>
        public bool AddWhitelist(IList<WhitelistItem> items)
        {
            return items != null && AddNumbers(WhitelistFile, items.Select(i => i.PhoneNumber));
        }

        public void RemoveWhitelist(IList<WhitelistItem> items)
        {
            if (items != null) RemoveNumbers(WhitelistFile, items.Select(i => i.PhoneNumber));
        }

        public void AddAllowlist(IList<AllowListItem> items)
        {
            if (items != null) AddNumbers(AllowlistFile, items.Select(i => i.PhoneNumber));
        }

        public void RemoveAllowlist(IList<AllowListItem> items)
        {
            if (items != null) RemoveNumbers(AllowlistFile, items.Select(i => i.PhoneNumber));
        }

        public int GetBlacklistCount()
        {
            return ReadNumbers(BlacklistFile).Count;
        }

        public int GetAllowlistCount()
        {
            return ReadNumbers(AllowlistFile).Count;
        }

        public bool InBlacklist(string phoneNumber)
        {
            return ReadNumbers(BlacklistFile).Any(n => PhoneNumbersUtils.IsSameNumber(n, phoneNumber));
        }

        public bool InWhitelist(string phoneNumber)
        {
            return ReadNumbers(WhitelistFile).Any(n => PhoneNumbersUtils.IsSameNumber(n, phoneNumber));
        }

        public bool InAllowlist(string phoneNumber)
        {
            return ReadNumbers(AllowlistFile).Any(n => PhoneNumbersUtils.IsSameNumber(n, phoneNumber));
        }

        /// <summary>
        /// The loose match the blocked lists use: the last seven digits.
        /// </summary>
        public bool InBlacklistMDTM(string phoneNumber)
        {
            return ReadNumbers(BlacklistFile).Any(n => PhoneNumbersUtils.IsSameNumber(7, n, phoneNumber));
        }

        public bool InAllowlistMDTM(string phoneNumber)
        {
            return ReadNumbers(AllowlistFile).Any(n => PhoneNumbersUtils.IsSameNumber(7, n, phoneNumber));
        }

        #endregion

        #region Blocked calls

        // Row: Id, PhoneNumber, DateTime, BlockedBy, Type, new flag ("1" until GetNewAddedBlockedCalls).

        public IList<Call> GetAllBlockedCalls()
        {
            return ReadRows(CallsFile).Select(ToCall).ToList();
        }

        /// <summary>
        /// The calls recorded since the last call of this method.
        /// </summary>
        public IList<Call> GetNewAddedBlockedCalls()
        {
            var rows = ReadRows(CallsFile);
            var added = rows.Where(r => r[5] == "1").ToList();
            if (added.Count > 0)
            {
                added.ForEach(r => r[5] = "0");
                WriteRows(CallsFile, rows);
            }
            return added.Select(ToCall).ToList();
        }

        public bool IsHasNewBlockedCall()
        {
            return ReadRows(CallsFile).Any(r => r[5] == "1");
        }

        /// <summary>
        /// Records blocked calls (the filtering service does); an empty Id gets the next free one.
        /// </summary>
        public void AddBlockedCalls(IList<Call> calls)
        {
            if (calls == null) return;
            var rows = ReadRows(CallsFile);
            int nextId = NextId(rows);
            foreach (Call c in calls)
            {
                if (string.IsNullOrEmpty(c.Id)) c.Id = (nextId++).ToString(CultureInfo.InvariantCulture);
                rows.Add(new[] { c.Id, c.PhoneNumber, c.DateTime, c.BlockedBy, c.Type.ToString(), "1" });
            }
            WriteRows(CallsFile, rows);
        }

        /// <summary>
        /// Removes the calls with the given Ids; null removes all.
        /// </summary>
        public void RemoveBlockedCall(IList<Call> calls)
        {
            if (calls == null)
            {
                WriteRows(CallsFile, new List<string[]>());
                return;
            }
            var ids = new HashSet<string>(calls.Select(c => c.Id));
            WriteRows(CallsFile, ReadRows(CallsFile).Where(r => !ids.Contains(r[0])).ToList());
        }

        private static Call ToCall(string[] r)
        {
            return new Call { Id = r[0], PhoneNumber = r[1], DateTime = r[2], BlockedBy = r[3], Type = ToType(r[4]) };
        }

        #endregion

        #region Blocked messages

        // Row: Id, PhoneNumber, DateTime, Content, HasBeenRead, BlockedBy, Type, new flag.

        public IList<Message> GetAllBlockedMessages()
        {
            return ReadRows(MessagesFile).Select(ToMessage).ToList();
        }

        /// <summary>
        /// The messages recorded since the last call of this method.
        /// </summary>
        public IList<Message> GetNewAddedBlockedMessages()
        {
            var rows = ReadRows(MessagesFile);
            var added = rows.Where(r => r[7] == "1").ToList();
            if (added.Count > 0)
            {
                added.ForEach(r => r[7] = "0");
                WriteRows(MessagesFile, rows);
            }
            return added.Select(ToMessage).ToList();
        }

        public bool IsHasNewBlockedMessage()
        {
            return ReadRows(MessagesFile).Any(r => r[7] == "1");
        }

        /// <summary>
        /// Records blocked messages (the filtering service does) as unread; an empty Id gets the
        /// next free one.
        /// </summary>
        public void AddBlockedMessages(IList<Message> messages)
        {
            if (messages == null) return;
            var rows = ReadRows(MessagesFile);
            int nextId = NextId(rows);
            foreach (Message m in messages)
            {
                if (string.IsNullOrEmpty(m.Id)) m.Id = (nextId++).ToString(CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(m.HasBeenRead)) m.HasBeenRead = "false";
                rows.Add(new[] { m.Id, m.PhoneNumber, m.DateTime, m.Content, m.HasBeenRead, m.BlockedBy, m.Type.ToString(), "1" });
            }
            WriteRows(MessagesFile, rows);
            HasUnreadMsg = true;
        }

        /// <summary>
        /// Removes the messages with the given Ids; null removes all.
        /// </summary>
        public void RemoveBlockedMessage(IList<Message> messages)
        {
            if (messages == null)
            {
                WriteRows(MessagesFile, new List<string[]>());
                return;
            }
            var ids = new HashSet<string>(messages.Select(m => m.Id));
            WriteRows(MessagesFile, ReadRows(MessagesFile).Where(r => !ids.Contains(r[0])).ToList());
        }

        /// <summary>
        /// Stores the HasBeenRead of each given message on the stored one with the same Id.
        /// </summary>
        public void SetBlockedMessageToRead(IList<Message> messages)
        {
            if (messages == null) return;
            var rows = ReadRows(MessagesFile);
            foreach (Message m in messages)
            {
                foreach (var r in rows.Where(r => r[0] == m.Id))
                {
                    r[4] = m.HasBeenRead ?? "true";
                }
            }
            WriteRows(MessagesFile, rows);
        }

        private static Message ToMessage(string[] r)
        {
            return new Message { Id = r[0], PhoneNumber = r[1], DateTime = r[2], Content = r[3], HasBeenRead = r[4], BlockedBy = r[5], Type = ToType(r[6]) };
        }

        #endregion

        #region Settings

        // Row: key (Setting.SettingsKeyStr), value as text.

        /// <summary>
        /// Values written as "true"/"false" (or as bools) come back as bools, others as their text.
        /// </summary>
        public Dictionary<string, object> GetAllSettings()
        {
            var settings = new Dictionary<string, object>();
            foreach (var r in ReadRows(SettingsFile))
            {
                bool b;
                settings[r[0]] = bool.TryParse(r[1], out b) ? (object)b : r[1];
            }
            return settings;
        }

        /// <summary>
        /// items[i] is stored with values[i].
        /// </summary>
        public void SetAllSettings(IList<Setting.SettingItem> items, IList<object> values)
        {
            var rows = ReadRows(SettingsFile);
            for (int i = 0; i < items.Count && i < values.Count; i++)
            {
                SetRow(rows, Setting.SettingsKeyStr[(int)items[i]], Convert.ToString(values[i], CultureInfo.InvariantCulture));
            }
            WriteRows(SettingsFile, rows);
        }

        public void SetSettingValue(Setting setting)
        {
            var rows = ReadRows(SettingsFile);
            SetRow(rows, Setting.SettingsKeyStr[(int)setting.SettingName], setting.SettingValue);
            WriteRows(SettingsFile, rows);
        }

        private static void SetRow(List<string[]> rows, string key, string value)
        {
            var row = rows.FirstOrDefault(r => r[0] == key);
            if (row == null) rows.Add(new[] { key, value });
            else row[1] = value;
        }

        #endregion

        #region Files

        private static List<string> ReadNumbers(string file)
        {
            return ReadRows(file).Select(r => r[0]).ToList();
        }

        /// <summary>
        /// Stores the numbers not yet in the list (same number in any format); true if any was.
        /// </summary>
        private static bool AddNumbers(string file, IEnumerable<string> numbers)
        {
            var rows = ReadRows(file);
            bool added = false;
            foreach (string n in numbers)
            {
                if (string.IsNullOrEmpty(n) || rows.Any(r => PhoneNumbersUtils.IsSameNumber(r[0], n))) continue;
                rows.Add(new[] { n });
                added = true;
            }
            if (added) WriteRows(file, rows);
            return added;
        }

        private static void RemoveNumbers(string file, IEnumerable<string> numbers)
        {
            var toRemove = numbers.ToList();
            WriteRows(file, ReadRows(file).Where(r => !toRemove.Any(n => PhoneNumbersUtils.IsSameNumber(r[0], n))).ToList());
        }

        private static int NextId(List<string[]> rows)
        {
            int max = 0, id;
            foreach (var r in rows)
            {
                if (int.TryParse(r[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && id > max) max = id;
            }
            return max + 1;
        }

        private static Call.PhoneNumberType ToType(string text)
        {
            Call.PhoneNumberType type;
            return Enum.TryParse(text, out type) ? type : Call.PhoneNumberType.Normal;
        }

        private static List<string[]> ReadRows(string file)
        {
            var rows = new List<string[]>();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(file)) return rows;
                using (var reader = new StreamReader(store.OpenFile(file, FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        rows.Add(line.Split('\t').Select(Unescape).ToArray());
                    }
                }
            }
            return rows;
        }

        private static void WriteRows(string file, List<string[]> rows)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile(file, FileMode.Create, FileAccess.Write)))
            {
                foreach (var r in rows)
                {
                    writer.WriteLine(string.Join("\t", r.Select(Escape)));
                }
            }
        }

        // Tabs, line breaks and backslashes in a field are written as \t, \n, \r and \\.
        private static string Escape(string field)
        {
            return (field ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string field)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < field.Length; i++)
            {
                char c = field[i];
                if (c == '\\' && i + 1 < field.Length)
                {
                    c = field[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion
    }
}
