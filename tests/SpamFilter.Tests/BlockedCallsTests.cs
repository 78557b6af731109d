/*
 * Drives the whole app through a scripted TestPhone, whose Run and Start return the screen text,
 * to check the blocked-calls page from listing to deletion and the back path after a protocol
 * launch. PhoneWithThreeBlockedCalls seeds the phone's contacts, call log and service files and
 * the app's own store, so both sides agree before the first Start. Each step asserts on the screen
 * and files left by the step before, so the order of commands inside a test matters.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using Xunit;

namespace SpamFilter.Tests
{
    public class BlockedCallsTests
    {
        /// <summary>
        /// This number is in contacts.txt, so its row shows a name; the other number has no contact
        /// and shows itself in both columns.
        /// </summary>
        private const string Anna = "0401234567";
        private const string Other = "0509999999";

        /// <summary>A phone whose service blocks the block list's numbers and withheld callers.</summary>
        private static TestPhone PhoneWithThreeBlockedCalls()
        {
            // Three calls, oldest first; the middle line has an empty number, which the page shows
            // as a withheld caller.
            var phone = new TestPhone("contacts.txt", "Anna\t" + Anna + "\n",
                "calls.txt", "2024-05-01 10:00:00\t" + Anna + "\n2024-05-02 11:00:00\t\n2024-05-03 12:00:00\t" + Other + "\n");
            Directory.CreateDirectory(Path.Combine(phone.Folder, "service"));
            File.WriteAllText(Path.Combine(phone.Folder, "service/blacklist.txt"), Anna + "\n" + Other + "\n");
            // Turns on the service's block-list and withheld-caller filters, so all three calls
            // count as blocked.
            File.WriteAllText(Path.Combine(phone.Folder, "service/settings.txt"), "BlacklistFilter=True\nPrivate=True\n");
            new StorageAccessor().AddBlacklist(new List<BlacklistItem> { new BlacklistItem { PhoneNumber = Anna }, new BlacklistItem { PhoneNumber = Other } });
            return phone;
        }

        /// <summary>
        /// Splits on newlines, trims stray carriage returns and drops blanks, so Contains checks
        /// whole numbers rather than substrings.
        /// </summary>
        private static string[] Numbers(string list)
        {
            return list.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        [Fact]
        public void BlockedCallsAreListedNamedUnblockedBlockedCalledBackPinnedAndDeleted()
        {
            using (var phone = PhoneWithThreeBlockedCalls())
            {
                phone.Start();
                phone.Run("tap ButtonAccept");
                var list = phone.Run("tap ViewBlockedCall");
                Assert.Contains("== BlockedCallsPage", list);
                // Rows come newest first: the other number, then the withheld call, then the
                // contact; other > 0 also fails when a row is missing.
                int other = list.IndexOf("#0 [" + Other + " | " + Other), withheld = list.IndexOf("#1 [Private number | private"), anna = list.IndexOf("#2 [Anna | " + Anna);
                Assert.True(other > 0 && withheld > other && anna > withheld, list);

                // Unblocking and blocking again reach the service at once and the store when the page is left.
                var held = phone.Run("hold Anna"); Assert.True(held.Contains("context: 0 delete 1 unblock"), held);
                Assert.Contains("* toast: Number unblocked", phone.Run("item 1"));
                Assert.DoesNotContain(Anna, Numbers(phone.Read("service/blacklist.txt")));
                phone.Run("back");
                Assert.False(new StorageAccessor().InBlacklist(Anna));
                phone.Run("tap ViewBlockedCall");
                // With the number unblocked, the same menu slot 1 now offers blocking.
                Assert.Contains("context: 0 delete 1 add to block list", phone.Run("hold Anna"));
                Assert.Contains("* toast: Number blocked", phone.Run("item 1"));
                Assert.Contains(Anna, Numbers(phone.Read("service/blacklist.txt")));
                phone.Run("back");
                Assert.True(new StorageAccessor().InBlacklist(Anna));

                phone.Run("tap ViewBlockedCall");
                // CallIcon 2 taps the call icon on row 2, the contact's row, and the call report
                // carries the contact's name.
                Assert.Contains("* phone call: " + Anna + " (Anna)", phone.Run("tap CallIcon 2"));
                Assert.Contains("* tile: created /Views/BlockedCallsPage.xaml", phone.Run("appbar 0"));
                Assert.Contains("/Views/BlockedCallsPage.xaml", phone.Read("tiles.txt"));

                // A withheld caller offers the private-number setting; a call blocked meanwhile joins the list on return.
                phone.Run("hold Private", "ok");
                Assert.Contains("== AdvancedSettingPage", phone.Run("item 1"));
                // A call logged while the settings page is open; returning reloads the list, so
                // the new call heads it, the contact moves to row 3 and no fifth row appears.
                File.AppendAllText(Path.Combine(phone.Folder, "calls.txt"), "2024-05-04 09:00:00\t" + Other + "\n");
                list = phone.Run("back");
                Assert.Contains("#0 [" + Other + " | " + Other + " | 5/4", list);
                Assert.Contains("#3 [Anna", list);
                Assert.DoesNotContain("#4", list);

                // Deleting one call, then all, holds after a restart.
                phone.Run("hold " + Other, "item 0", "back", "quit");
                Assert.Equal(3, new StorageAccessor().GetAllBlockedCalls().Count);
                phone.Start();
                list = phone.Run("tap ViewBlockedCall");
                Assert.Contains("#0 [" + Other + " | " + Other + " | 5/3", list);
                Assert.DoesNotContain("#3", list);
                // Menu item 0 deletes every blocked call, which after the next restart shows as an
                // empty page and an empty store.
                phone.Run("menu 0", "back", "quit");
                phone.Start();
                Assert.Contains("No blocked calls", phone.Run("tap ViewBlockedCall"));
                Assert.Empty(new StorageAccessor().GetAllBlockedCalls());
            }
        }

        [Fact]
        public void BackFromTheProtocolLaunchLeadsToTheMainPage()
        {
            using (var phone = PhoneWithThreeBlockedCalls())
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "quit");
                // The protocol URI opens the blocked-calls page directly; back must then reach
                // MainPage instead of closing the app.
                Assert.Contains("#2 [Anna", phone.Start("/Protocol?encodedLaunchUri=nokiaspamfilter%3ABlockedCall"));
                Assert.Contains("== MainPage", phone.Run("back"));
            }
        }
    }
}
