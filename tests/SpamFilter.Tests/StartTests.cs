/*
 * Checks start-up behaviour on simulated phones: the privacy page on first run, the main page
 * after acceptance, a setting kept across a restart, and a separate store for each phone folder.
 * Start and Run return the rendered screen text, which the assertions search.
 */
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI;
using Xunit;

namespace SpamFilter.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewUserAcceptsPrivacyTurnsBlockListOffAndFindsItOffAfterRestart()
        {
            using (var phone = new TestPhone())
            {
                Assert.Contains("== PrivacyPage", phone.Start());
                var main = phone.Run("tap ButtonAccept");
                Assert.Contains("== MainPage", main);
                Assert.Contains("ToggleSwitchBlacklistFilter", main);
                Assert.Contains("ViewBlockedCall [0 blocked calls]", main);

                Assert.Contains("Block list filter off: off", phone.Run("uncheck ToggleSwitchBlacklistFilter"));
                Assert.Contains("BlacklistFilter=False", phone.Read("service/settings.txt"));
                // The static settings dictionary is keyed by the SettingsKeyStr entry at the
                // BlacklistFilter index and must agree with the file.
                Assert.Equal(false, AppData.StorageAccessor.GetAllSettings()[Setting.SettingsKeyStr[(int)Setting.SettingItem.BlacklistFilter]]);
                phone.Run("quit");

                // A restart goes straight to the main page, so the acceptance was remembered
                // together with the switched-off filter.
                var again = phone.Start();
                Assert.Contains("== MainPage", again);
                Assert.Contains("Block list filter off: off", again);
            }
        }

        [Fact]
        public void EachPhoneFolderKeepsItsOwnStoreAndAFolderMadeBeforehandIsANewPhone()
        {
            using (var first = new TestPhone("contacts.txt", "Anna\t0401234567\n"))
            using (var second = new TestPhone("contacts.txt", "Anna\t0401234567\n"))
            {
                first.Start();
                // The first menu item on the block list opens the contacts, and confirming a pick
                // brings the count to one of the 1000-number limit.
                Assert.Contains("1/1000 numbers", first.Run("tap ButtonAccept", "tap ButtonBlacklist", "menu 0", "tap Anna", "appbar 0"));
                first.Run("quit");

                // The second phone has the same contacts, yet it still shows first-run behaviour
                // and an empty block list, so nothing is shared between folders.
                Assert.Contains("== PrivacyPage", second.Start());
                Assert.Contains("No numbers in the block list.", second.Run("tap ButtonAccept", "tap ButtonBlacklist"));
                second.Run("quit");

                Assert.Contains("== MainPage", first.Start());
                Assert.Contains("[Anna | 0401234567]", first.Run("tap ButtonBlacklist"));
            }
        }

        [Fact]
        public void CancellingThePrivacyPageEndsTheApp()
        {
            using (var phone = new TestPhone())
            {
                phone.Start();
                // Cancelling closes the app without recording acceptance, so the next start shows
                // the privacy page again.
                Assert.Contains("the app is closed", phone.Run("tap ButtonCancel"));
                Assert.Contains("== PrivacyPage", phone.Start());
            }
        }
    }
}
