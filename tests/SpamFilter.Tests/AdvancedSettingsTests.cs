/*
 * Drives the advanced settings page end to end through TestPhone, a scripted phone whose Run
 * output is searched for screen text. Tests write calls.txt and sms.txt in its Folder to feed
 * blocked traffic, and they read the service, tile and toast files to see what the app produced.
 * Each test starts the app, taps ButtonAccept, then checks one setting. The settings covered are
 * private-number blocking and its dependency on the block list filter, the live tile and its
 * count, notification toasts, manual keyword update with exit, and number lookup. Saved values are
 * also checked directly through AppData.StorageAccessor.
 */
using System.IO;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI;
using Xunit;

namespace SpamFilter.Tests
{
    public class AdvancedSettingsTests
    {
        [Fact]
        public void PrivateBlockingNeedsTheBlockListThenReachesServiceAndBlockedCalls()
        {
            using (var phone = new TestPhone())
            {
                phone.Start();
                // The block list filter is unchecked before the page opens, so checking private
                // blocking hits the dependency: a reminder appears and the switch falls back to
                // off. The ok answers the prompt that opening the page raises in that state.
                phone.Run("tap ButtonAccept", "uncheck ToggleSwitchBlacklistFilter", "tap ButtonAdvanced", "ok");
                var off = phone.Run("check ToggleSwitchPrivate");
                Assert.Contains("messagebox: block list filter off", off);
                Assert.Contains("ToggleSwitchPrivate Off: off", off);

                // With the filter back on, the same check sticks. Private=True in
                // service/settings.txt shows the change reached the service, and the lookup after
                // leaving the page shows it was stored under the Private key.
                phone.Run("back", "check ToggleSwitchBlacklistFilter", "tap ButtonAdvanced");
                Assert.Contains("ToggleSwitchPrivate On: on", phone.Run("check ToggleSwitchPrivate"));
                Assert.Contains("Private=True", phone.Read("service/settings.txt"));
                phone.Run("back");
                Assert.Equal(true, AppData.StorageAccessor.GetAllSettings()[Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]]);

                // Opened again, the stored on stays on without a reminder.
                var again = phone.Run("tap ButtonAdvanced");
                Assert.Contains("ToggleSwitchPrivate On: on", again);
                Assert.DoesNotContain("messagebox", again);

                // A line holding only a time and an empty number field stands for one call from a
                // hidden number, so the blocked calls page lists it as a private number.
                File.WriteAllText(Path.Combine(phone.Folder, "calls.txt"), "2026-01-01 10:00:00\t\n");
                Assert.Contains("Private number | private", phone.Run("back", "tap ViewBlockedCall"));
            }
        }

        [Fact]
        public void LiveTileSwitchPinsWithTheCountsAndRemovesTheTile()
        {
            using (var phone = new TestPhone())
            {
                phone.Start();
                // Private blocking is turned on first so that the one call line written next
                // counts as blocked, giving count 1 on the tile created when the switch is
                // checked.
                phone.Run("tap ButtonAccept", "tap ButtonAdvanced", "check ToggleSwitchPrivate");
                File.WriteAllText(Path.Combine(phone.Folder, "calls.txt"), "2026-01-01 10:00:00\t\n");
                phone.Run("back", "tap ButtonAdvanced");
                Assert.Contains("* tile: created /Views/MainPage.xaml \"Spam filter\" count 1", phone.Run("check ToggleSwitchLivetile"));
                // tiles.txt keeps the pinned tile's URI until unchecking the switch deletes it.
                Assert.Contains("/Views/MainPage.xaml", phone.Read("tiles.txt"));

                var removed = phone.Run("uncheck ToggleSwitchLivetile");
                Assert.Contains("* tile: deleted /Views/MainPage.xaml", removed);
                Assert.Contains("ToggleSwitchLivetile Off: off", removed);
                Assert.DoesNotContain("/Views/MainPage.xaml", phone.Read("tiles.txt"));

                // The privacy link is tapped by its visible text and opens the browser, not
                // another page.
                Assert.Contains("* browser: http://www.privacy-info.example", phone.Run("tap Tap here for privacy info"));
            }
        }

        [Fact]
        public void PrivateBlockingStaysOnAfterAMainPageSwitchAndARestart()
        {
            using (var phone = new TestPhone())
            {
                phone.Start();
                // Checking a main page switch after leaving the page must not reset private
                // blocking. Quit followed by Start then shows that the value is restored after a
                // restart.
                phone.Run("tap ButtonAccept", "tap ButtonAdvanced", "check ToggleSwitchPrivate", "back", "check ToggleSwitchKeywordsFilter");
                Assert.Contains("ToggleSwitchPrivate On: on", phone.Run("tap ButtonAdvanced"));
                phone.Run("quit");
                phone.Start();
                Assert.Contains("ToggleSwitchPrivate On: on", phone.Run("tap ButtonAdvanced"));
            }
        }

        [Fact]
        public void NotificationSettingToastsNewBlockedCallsAndSmsWithTheirLinks()
        {
            using (var phone = new TestPhone())
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "tap ButtonAdvanced", "check ToggleSwitchPrivate");
                File.WriteAllText(Path.Combine(phone.Folder, "calls.txt"), "2026-01-01 10:00:00\t\n");
                // The first blocked call arrives while notifications are off, so returning raises
                // no toast. The toast after the second call therefore reports one new call, not
                // two.
                Assert.DoesNotContain("toast", phone.Run("back"));
                phone.Run("tap ButtonAdvanced", "check ToggleSwitchAcceptNotification");

                File.AppendAllText(Path.Combine(phone.Folder, "calls.txt"), "2026-01-01 11:00:00\t\n");
                File.WriteAllText(Path.Combine(phone.Folder, "sms.txt"), "2026-01-01 11:00:00\t\thi\n");
                var shown = phone.Run("back");
                Assert.Contains("* toast: Blocked calls 1 new -> nokiaspamfilter:BlockedCall", shown);
                Assert.Contains("* toast: Blocked SMS 1 new -> nokiaspamfilter:BlockedMessage", shown);
                phone.Run("quit");
                // Each toast's launch target is the last tab-separated field in toasts.txt. Since
                // the SMS toast is written last, starting with its target opens the blocked
                // message thread list.
                Assert.Contains("== BlockedThreadsPage", phone.Start(phone.Read("toasts.txt").Trim().Split('\t').Last()));
            }
        }

        [Fact]
        public void LiveTileCountRisesWithNewBlockedCallsAndSmsAndFallsAsTheyAreViewed()
        {
            using (var phone = new TestPhone())
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "tap ButtonAdvanced", "check ToggleSwitchPrivate", "check ToggleSwitchLivetile");
                File.WriteAllText(Path.Combine(phone.Folder, "calls.txt"), "2026-01-01 10:00:00\t\n2026-01-01 11:00:00\t\n");
                File.WriteAllText(Path.Combine(phone.Folder, "sms.txt"), "2026-01-01 10:00:00\t\thi\n");
                // Two call lines and one SMS line give count 3 on the tile when the app is
                // returned to, and tapping the tile after quit shows the same count.
                Assert.Contains("* tile: updated /Views/MainPage.xaml \"Spam filter\" count 3", phone.Run("back"));
                phone.Run("quit");
                Assert.Contains("* tile tapped: /Views/MainPage.xaml \"Spam filter\" count 3", phone.Start("/Views/MainPage.xaml"));
                // Viewing blocked calls takes its two items off the count, leaving 1 for the
                // unseen SMS. Viewing the SMS then clears the count, so the tile shows its back
                // content.
                Assert.Contains("* tile: updated /Views/MainPage.xaml \"Spam filter\" count 1 ", phone.Run("tap ViewBlockedCall"));
                Assert.Contains("* tile: updated /Views/MainPage.xaml \"Spam filter\" back", phone.Run("back", "tap ViewBlockedSMS"));
            }
        }

        [Fact]
        public void ManualUpdateTakesKeywordsAndBackWithExitAppSavesAndEnds()
        {
            // TestPhone is given a keywords.txt with one keyword, which the manual update button
            // must copy to service/keywords.txt.
            using (var phone = new TestPhone("keywords.txt", "casino\n"))
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "quit");
                // Opening the page directly with ExitAppKey=ExitApp makes back close the app
                // instead of returning to the main page, and the setting changed just before must
                // still be saved.
                phone.Start("/Views/AdvancedSettingPage.xaml?ExitAppKey=ExitApp");
                phone.Run("tap ButtonManuallyUpdate");
                Assert.Contains("casino", phone.Read("service/keywords.txt"));

                phone.Run("check ToggleSwitchPrivate");
                Assert.Contains("the app is closed", phone.Run("back"));
                Assert.Equal(true, AppData.StorageAccessor.GetAllSettings()[Setting.SettingsKeyStr[(int)Setting.SettingItem.Private]]);
            }
        }

        [Fact]
        public void NumberLookupShowsRegionAndOperatorOrNoResult()
        {
            // One prefix has a plus and country digits and the other is local. Input typed without
            // the plus or with spaces must still match, and a number matching no prefix gives No
            // result.
            using (var phone = new TestPhone("prefixes.txt", "+86138\tBeijing\tChina Mobile\n040\tHelsinki\tElisa\n"))
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "tap ButtonAdvanced");
                var page = phone.Run("tap ButtonSearch");
                Assert.Contains("== PhoneNumberAttributionPage", page);
                Assert.Contains("appbar: 0 (search)", page);

                phone.Run("type TextBoxNumber 86138 1234");
                Assert.Contains("Beijing China Mobile", phone.Run("appbar 0"));
                phone.Run("type TextBoxNumber 040 123");
                Assert.Contains("Helsinki Elisa", phone.Run("appbar 0"));
                phone.Run("type TextBoxNumber 0777");
                Assert.Contains("No result", phone.Run("appbar 0"));

                // A blank number leaves the search page as it was, with the search button and no
                // location result.
                var empty = phone.Run("type TextBoxNumber  ", "appbar 0");
                Assert.Contains("appbar: 0 (search)", empty);
                Assert.DoesNotContain("Location", empty);
            }
        }
    }
}
