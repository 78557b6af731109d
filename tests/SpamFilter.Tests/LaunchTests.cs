/*
 * Starts the app through launch URIs: links from the call and SMS history that ask to block a
 * number, the about page, protocol links and a pinned tile. Each test first accepts on the
 * first-run page and quits, so the later launches run on an app that has been accepted.
 */
using System.IO;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using Xunit;

namespace SpamFilter.Tests
{
    public class LaunchTests
    {
        /// <summary>
        /// The number is appended to these query strings as it stands.
        /// </summary>
        private const string FromCalls = "/Views/MainPage.xaml?BlockUnblockCallNumber=";
        private const string FromSms = "/Views/MainPage.xaml?BlockUnblockSmsNumber=";

        [Fact]
        public void NumberFromHistoryIsBlockedOrItsOwnStateShown()
        {
            using (var phone = new TestPhone())
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "quit");

                var offer = phone.Start(FromCalls + "0401234567");
                Assert.Contains("== AddPhoneNumberFromHistoryPage", offer);
                Assert.Contains("block number?", offer);
                // Confirming blocks the number in both store and service file, shows a toast and
                // closes the app.
                var done = phone.Run("tap OK");
                Assert.Contains("* toast: Number blocked", done);
                Assert.Contains("the app is closed", done);
                Assert.True(new StorageAccessor().InBlacklist("0401234567"));
                Assert.Contains("0401234567", phone.Read("service/blacklist.txt"));

                // A number already blocked only gets a notice, whichever history the link came
                // from.
                Assert.Contains("already in block list", phone.Start(FromSms + "0401234567"));
                Assert.Contains("the app is closed", phone.Run("tap OK"));

                new StorageAccessor().AddAllowlist(new[] { new AllowListItem { PhoneNumber = "0509876543" } });
                // A number on the allow list shows the Allowlist_Removed text instead of the
                // offer.
                Assert.Contains("Allowlist_Removed", phone.Start(FromCalls + "0509876543"));
                Assert.Contains("the app is closed", phone.Run("back"));

                // The withheld marker offers the private-number setting, and OK opens the settings
                // page.
                Assert.Contains("block private numbers?", phone.Start(FromCalls + "private"));
                Assert.Contains("== AdvancedSettingPage", phone.Run("tap OK"));

                // A thousand distinct entries, from 0600000000 upward, make the page report a full
                // list and refuse the new number.
                new StorageAccessor().AddBlacklist(Enumerable.Range(0, 1000).Select(i => new BlacklistItem { PhoneNumber = "0600" + i.ToString("D6") }).ToList());
                Assert.Contains("block list full", phone.Start(FromCalls + "0701234567"));
                Assert.Contains("the app is closed", phone.Run("tap OK"));
                Assert.False(new StorageAccessor().InBlacklist("0701234567"));
            }
        }

        [Fact]
        public void AboutPageShowsTheAppsVersion()
        {
            using (var phone = new TestPhone())
                Assert.Contains("about\n1.0.0.0\n", phone.Start("/SpamFilterHelp/Views/AboutPage.xaml").Replace("\r", ""));
        }

        [Fact]
        public void ProtocolLinksAndTilesOpenTheirPagesAndBlockedCallsToast()
        {
            using (var phone = new TestPhone())
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "quit");
                phone.Start(FromCalls + "0401234567");
                phone.Run("tap OK");
                // Two calls from the now blocked number, so the page and its tile both count two.
                File.AppendAllText(Path.Combine(phone.Folder, "calls.txt"), "2026-07-01 10:00:00\t0401234567\n2026-07-01 11:00:00\t0401234567\n");

                var calls = phone.Start("nokiaspamfilter:BlockedCall");
                // A protocol link opens through /Protocol, with the colon encoded as %3A in
                // encodedLaunchUri.
                Assert.Contains("== BlockedCallsPage /Protocol?encodedLaunchUri=nokiaspamfilter%3ABlockedCall", calls);
                Assert.Contains("#1 ", calls);
                Assert.Contains("* tile: created /Views/BlockedCallsPage.xaml \"Blocked calls\" count 2", phone.Run("appbar 0"));
                // Menu items can be chosen by label as well as by index.
                phone.Run("hold 0401234567 0", "item unblock", "hold 0401234567 0");
                Assert.Contains("* toast: Number blocked", phone.Run("item add to block list"));
                Assert.Contains("== MainPage", phone.Run("back"));

                var tile = phone.Start("/Views/BlockedCallsPage.xaml");
                // Starting at the pinned page reports the tile tap with its title and count.
                Assert.Contains("* tile tapped: /Views/BlockedCallsPage.xaml \"Blocked calls\" count 2", tile);
                Assert.Contains("== BlockedCallsPage /Views/BlockedCallsPage.xaml", tile);
                phone.Run("quit");

                Assert.Contains("== BlockedThreadsPage /Protocol?encodedLaunchUri=nokiaspamfilter%3ABlockedMessage", phone.Start("nokiaspamfilter:BlockedMessage"));
                Assert.Contains("== MainPage", phone.Run("back"));
                phone.Run("quit");
                Assert.Contains("== MainPage /Protocol?encodedLaunchUri=nokiaspamfilter%3AMainPage", phone.Start("nokiaspamfilter:MainPage"));
            }
        }
    }
}
