/*
 * Drives a simulated phone through the profile page that opens from each list: blocked calls,
 * block list, blocked messages and allow list. It reads the rendered screen text and the service
 * files after each step. Each test starts the app once to accept the privacy page, then restarts
 * it with a query string that blocks a number. It then writes call and message logs into the phone
 * folder and restarts again so the main page loads them. Where the test holds a StorageAccessor,
 * block and trust results are checked against both the on-disk list files and that accessor.
 */
using System;
using System.IO;
using Nokia.SpamFilter.DataAccess;
using Xunit;

namespace SpamFilter.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void ProfileFromEachListShowsTheNumberActsOnItAndSavesItsName()
        {
            // The event is placed five minutes back. Substring(11, 5) of the "yyyy-MM-dd HH:mm:ss"
            // text takes the "HH:mm" part, which is what the profile is expected to show.
            string time = DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss");
            using (var phone = new TestPhone("contacts.txt", "Alice\t0401111111\n", "phone.txt", "ChinaVariant=true\n", "keywords.txt", "spam\n"))
            {
                // The accessor is queried after each app action, so its answers track what the app
                // has written to the same phone store.
                var store = new StorageAccessor();
                phone.Start();
                phone.Run("tap ButtonAccept", "quit");
                // Tapping OK confirms blocking the number passed in the query string, which puts
                // it on the block list before any logs exist.
                phone.Start("/Views/MainPage.xaml?BlockUnblockCallNumber=0402222222");
                phone.Run("tap OK");
                // Both filters are switched on before the restart. The logged call then counts as
                // blocked, and the message from an unknown number counts as blocked by the keyword
                // from keywords.txt.
                File.WriteAllText(Path.Combine(phone.Folder, "service/settings.txt"), "BlacklistFilter=True\nKeywordsFilter=True\n");
                File.WriteAllText(Path.Combine(phone.Folder, "calls.txt"), time + "\t0402222222\n");
                File.WriteAllText(Path.Combine(phone.Folder, "sms.txt"), time + "\t0406666666\tcheap spam\n");
                phone.Start();

                // Blocked calls: the number, its time and unblock; it calls the number; saving it names it on the list.
                var profile = phone.Run("tap ViewBlockedCall", "tap 0402222222");
                Assert.Contains("== ProfilePage", profile);
                Assert.Contains(time.Substring(11, 5), profile);
                Assert.Contains("appbar: 0 [unblock]", profile);
                Assert.Contains("* phone call: 0402222222", phone.Run("tap TextBlockPhoneNumberString"));
                // The save-name command followed by the first menu item stores the number under
                // the typed name, and the page then shows that name in upper case.
                Assert.Contains("BOB", phone.Run("save-name Bob", "menu 0"));
                Assert.Contains("Bob\t0402222222", phone.Read("contacts.txt"));
                Assert.Contains("#0 [Bob | 0402222222", phone.Run("back"));
                // The first app bar button toggles the block, and the change is checked in both
                // the store and the file. Reopening the profile then offers block, and pressing
                // the button again puts the number back.
                phone.Run("tap Bob", "appbar 0");
                Assert.False(store.InBlacklistMDTM("0402222222"));
                Assert.DoesNotContain("0402222222", phone.Read("service/blacklist.txt"));
                Assert.Contains("appbar: 0 [block]", phone.Run("tap Bob"));
                phone.Run("appbar 0");
                Assert.True(store.InBlacklistMDTM("0402222222"));
                Assert.Contains("0402222222", phone.Read("service/blacklist.txt"));

                // Block list: unblock.
                Assert.Contains("appbar: 0 [unblock]", phone.Run("back", "tap ButtonBlacklist", "tap Bob"));
                Assert.Contains("No numbers in the block list.", phone.Run("appbar 0"));
                Assert.False(store.InBlacklistMDTM("0402222222"));
                Assert.Equal("", phone.Read("service/blacklist.txt").Trim());

                // Blocked messages: a keyword-blocked unknown number is trusted and saved as a contact.
                profile = phone.Run("back", "tap ViewBlockedSMS", "tap 0406666666", "tap ApplicationTitle");
                Assert.Contains("== ProfilePage", profile);
                Assert.Contains(time.Substring(11, 5), profile);
                Assert.Contains("appbar: 0 [trust]", profile);
                // On this profile the first app bar button trusts the number, adding it to the
                // whitelist store and whitelist.txt.
                phone.Run("save-name Carol", "menu 0", "appbar 0");
                Assert.True(store.InWhitelist("0406666666"));
                Assert.Contains("0406666666", phone.Read("service/whitelist.txt"));
                Assert.Contains("#0 [Carol | cheap spam", phone.Run("back"));

                // Allowed list: a contact added from the phone book is removed from its profile.
                phone.Run("back", "tap ButtonAllowNumberlist", "appbar 0", "tap Alice", "appbar 0");
                Assert.Contains("appbar: 0 [Allowlist_Removed]", phone.Run("tap Alice"));
                Assert.Contains("No numbers in the allow list.", phone.Run("appbar 0"));
                Assert.False(store.InAllowlist("0401111111"));
                Assert.Equal("", phone.Read("service/allowlist.txt").Trim());
            }
        }

        [Fact]
        public void ProfileFromEachListShowsTheNumbersRegionAndOperator()
        {
            string time = DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss");
            // The prefixes.txt entry maps the 050 prefix to a region and an operator, so every
            // profile for a 050 number should show that location.
            using (var phone = new TestPhone("contacts.txt", "Alice\t0401111111\n", "phone.txt", "ChinaVariant=true\n", "prefixes.txt", "050\tEspoo\tDNA\n"))
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "quit");
                phone.Start("/Views/MainPage.xaml?BlockUnblockCallNumber=0502222222");
                phone.Run("tap OK");
                File.WriteAllText(Path.Combine(phone.Folder, "calls.txt"), time + "\t0502222222\n");
                File.WriteAllText(Path.Combine(phone.Folder, "sms.txt"), time + "\t0502222222\thi\n");
                phone.Start();

                Assert.Contains("Location\nEspoo DNA\n", phone.Run("tap ViewBlockedCall", "tap 0502222222"));
                Assert.Contains("Location\nEspoo DNA\n", phone.Run("back", "back", "tap ButtonBlacklist", "tap 0502222222"));
                Assert.Contains("Location\nEspoo DNA\n", phone.Run("back", "back", "tap ViewBlockedSMS", "tap 0502222222", "tap ApplicationTitle"));
                // A number with no known prefix shows the no-result text.
                Assert.Contains("Location\nNo result\n", phone.Run("back", "back", "back", "tap ButtonAllowNumberlist", "appbar 0", "tap Alice", "appbar 0", "tap Alice"));
            }
        }
    }
}
