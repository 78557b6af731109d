/*
 * Exercises the allowed list from the main page switch through the contact picker, search, removal
 * and persistence, then the timed schedule that turns the list off when it ends. Contacts are
 * seeded through TestPhone and a block list entry through StorageAccessor before Start. The picker
 * must therefore refuse the blocked number and keep it out of service/allowlist.txt. The schedule
 * checks wait on the real clock, so they take up to about a minute and a half.
 */
using System;
using System.Linq;
using System.Threading;
using Nokia.SpamFilter.DataAccess;
using Xunit;

namespace SpamFilter.Tests
{
    public class AllowedListTests
    {
        [Fact]
        public void NewUserFillsSearchesAndTrimsTheAllowedListThenRunsItOnAShortSchedule()
        {
            using (var phone = new TestPhone("contacts.txt", "Anna Berg\t0401111111\nBob Carr\t0402222222\t0403333333\nCarl Dee\t0404444444\n"))
            {
                // One contact's number is put on the block list before start, so picking that
                // contact is refused with a message and it stays unticked.
                new StorageAccessor().AddBlacklist(new[] { new BlacklistItem { PhoneNumber = "0404444444" } });
                phone.Start();
                phone.Run("tap ButtonAccept");
                // an empty allowed list turns the switch straight off again
                Assert.Contains("ToggleSwitchAllowList Allow list: off", phone.Run("check ToggleSwitchAllowList"));

                Assert.Contains("== AllowedListPage", phone.Run("tap ButtonAllowNumberlist"));
                phone.Run("appbar 0");
                var refused = phone.Run("tap Carl");
                Assert.Contains("messagebox: Allowlist_Removed", refused);
                Assert.Contains("[ ] Carl Dee", refused);
                // Picking a contact with two numbers adds each number as its own row, and the
                // service file receives them as well.
                var list = phone.Run("tap Anna", "tap Bob", "appbar 0");
                Assert.Contains("== AllowedListPage", list);
                Assert.Contains("[Anna Berg | 0401111111]", list);
                Assert.Contains("[Bob Carr | 0403333333]", list);
                Assert.DoesNotContain("0404444444", list);
                Assert.Contains("0402222222", phone.Read("service/allowlist.txt"));

                var found = phone.Run("appbar 2", "type TextBoxSearch ann");
                Assert.Contains("Anna Berg", found);
                Assert.DoesNotContain("Bob Carr", found);
                Assert.Contains("Bob Carr", phone.Run("back"));

                // One number is removed with the long-press menu and the other with multi-select
                // (appbar 1, tap, appbar 0). That leaves only the first contact's number in the
                // service file.
                Assert.DoesNotContain("0402222222", phone.Run("hold 0402222222", "item remove"));
                Assert.DoesNotContain("0403333333", phone.Run("appbar 1", "tap 0403333333", "appbar 0"));
                Assert.Equal("0401111111", phone.Read("service/allowlist.txt").Trim());
                phone.Run("quit");

                phone.Start();
                list = phone.Run("tap ButtonAllowNumberlist");
                Assert.Contains("[Anna Berg | 0401111111]", list);
                Assert.DoesNotContain("Bob Carr", list);
                Assert.Equal(new[] { "0401111111" }, new StorageAccessor().GetAllAllowlist().Select(i => i.PhoneNumber));

                // a schedule from this minute to the next one: the allow list turns itself off when it ends
                if (DateTime.Now.Second >= 55) Thread.Sleep(6000);
                var from = DateTime.Now;
                var to = from.AddMinutes(1);
                phone.Run("back", "tap TextScheduleAbstract", "tap scheduled", "tap once",
                    "type FromTimePicker " + from.ToString("HH:mm"), "type ToTimePicker " + to.ToString("HH:mm"), "appbar 0");
                var main = phone.Run("check ToggleSwitchAllowList");
                Assert.Contains("ToggleSwitchAllowList Allow list: on", main);
                Assert.Contains(from.ToShortTimeString() + "-" + to.ToShortTimeString() + ", ", main);
                // The service file records the schedule as on, with recurrence off for a once
                // schedule.
                Assert.Contains("allowList=True\nschedule=True\nrecurrence=False", phone.Read("service/schedule.txt").Replace("\r", ""));

                // Polls the screen once a second, up to 90 times, until the end of the schedule
                // turns the switch off. The stored EnableAutoAllow must then be false as well.
                for (int i = 0; i < 90 && main.Contains("Allow list: on"); i++)
                {
                    Thread.Sleep(1000);
                    main = phone.Run("screen");
                }
                Assert.Contains("ToggleSwitchAllowList Allow list: off", main);
                Assert.Equal(false, new StorageAccessor().GetAllSettings()[Setting.SettingsKeyStr[(int)Setting.SettingItem.EnableAutoAllow]]);

                // switched to daily before it ends, a once schedule no longer turns the allow list off
                if (DateTime.Now.Second >= 55) Thread.Sleep(6000);
                from = DateTime.Now;
                to = from.AddMinutes(1);
                phone.Run("tap TextScheduleAbstract", "tap scheduled", "tap once", "type FromTimePicker " + from.ToString("HH:mm"),
                    "type ToTimePicker " + to.ToString("HH:mm"), "appbar 0", "check ToggleSwitchAllowList", "tap TextScheduleAbstract", "tap daily", "appbar 0");
                // Sleeps until two seconds into the end minute. For example, a to of 10:31:40
                // gives a wake time of 10:31:02. By then a once schedule would have ended, but the
                // daily one keeps the switch on.
                Thread.Sleep(to.AddSeconds(2 - to.Second) - DateTime.Now);
                Assert.Contains("ToggleSwitchAllowList Allow list: on", phone.Run("screen"));
            }
        }

        [Fact]
        public void SelectAllThenAddAddsEveryNumberNotOnTheBlockList()
        {
            // Select all (menu 0) ticks every contact number, and the number already on the block
            // list must be skipped rather than added.
            using (var phone = new TestPhone("contacts.txt", "Anna\t0401111111\nBob\t0402222222\t0404444444\n"))
            {
                new StorageAccessor().AddBlacklist(new[] { new BlacklistItem { PhoneNumber = "0404444444" } });
                phone.Start();
                var list = phone.Run("tap ButtonAccept", "tap ButtonAllowNumberlist", "appbar 0", "menu 0", "appbar 0");
                Assert.Contains("[Anna | 0401111111]", list);
                Assert.Contains("[Bob | 0402222222]", list);
                Assert.DoesNotContain("0404444444", phone.Read("service/allowlist.txt"));
            }
        }
    }
}
