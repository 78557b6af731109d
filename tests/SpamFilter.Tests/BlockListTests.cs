/*
 * Covers the block list as a new user builds it from the address book: adding contacts, refusing
 * allowed numbers, the 1000-number limit, and unblocking by selection and by long-press menu. Seed
 * data is written through StorageAccessor between quit and Start, so the app picks it up on the
 * next launch. Results are checked in storage and in service/blacklist.txt and
 * service/whitelist.txt.
 */
using System.Collections.Generic;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using Xunit;

namespace SpamFilter.Tests
{
    public class BlockListTests
    {
        [Fact]
        public void NewUserBlocksContactsFromTheAddressBookAndUnblocksThemBySelectionAndMenu()
        {
            using (var phone = new TestPhone("contacts.txt", "Anna\t0401111111\nBob\t0402222222\t050-333 3333\nCarl\t0404444444\nDora\t0405555555\n"))
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "quit");
                var store = new StorageAccessor();
                // The allowed number makes its contact unpickable. The whitelisted number is taken
                // off the whitelist once its contact is blocked.
                store.AddAllowlist(new List<AllowListItem> { new AllowListItem { PhoneNumber = "0401111111" } });
                store.AddWhitelist(new List<WhitelistItem> { new WhitelistItem { PhoneNumber = "0404444444" } });

                phone.Start();
                Assert.Contains("No numbers in the block list.", phone.Run("tap ButtonBlacklist"));
                Assert.Contains("[ ] Bob", phone.Run("menu 0"));
                var allowed = phone.Run("ok", "tap Anna");
                Assert.Contains("messagebox: Allowlist_Removed", allowed);
                Assert.Contains("[ ] Anna", allowed);
                phone.Run("tap Bob", "tap Carl");
                var list = phone.Run("appbar 0");
                Assert.Contains("== BlacklistPage", list);
                Assert.Contains("[Bob | 050-333 3333]", list);
                Assert.Contains("[Carl | 0404444444]", list);
                Assert.Contains("3/1000 numbers", list);
                Assert.DoesNotContain("No numbers", list);
                // The list shows numbers as entered, but storage keeps them without spaces or
                // dashes, so 050-333 3333 is stored as 0503333333. Two contacts with three numbers
                // give 3/1000.
                Assert.Equal(new[] { "0402222222", "0404444444", "0503333333" }, store.GetAllBlacklist().Select(b => b.PhoneNumber).OrderBy(n => n));
                Assert.Empty(store.GetAllWhitelist());
                Assert.Contains("0503333333", phone.Read("service/blacklist.txt"));
                Assert.DoesNotContain("0404444444", phone.Read("service/whitelist.txt"));

                Assert.Contains("appbar: 0 (unblock) | menu: 0 select all", phone.Run("appbar 0"));
                // Tapping rows in select mode ticks them and enables unblock. The last remaining
                // number is then removed through the long-press menu, which brings back the
                // empty-list text.
                var selected = phone.Run("tap 050-333 3333", "tap 0404444444");
                Assert.Contains("#1 [x]", selected);
                Assert.Contains("appbar: 0 [unblock]", selected);
                var after = phone.Run("appbar 0");
                Assert.DoesNotContain("Carl", after);
                Assert.DoesNotContain("050-333 3333", after);
                Assert.Contains("1/1000 numbers", after);
                phone.Run("hold 0402222222");
                Assert.Contains("No numbers in the block list.", phone.Run("item unblock"));
                phone.Run("back", "quit");

                // After quit, storage and the service file are both empty, and a fresh start still
                // shows the empty list.
                Assert.Empty(store.GetAllBlacklist());
                Assert.Equal("", phone.Read("service/blacklist.txt").Trim());
                Assert.Contains("No numbers in the block list.", phone.Start() + phone.Run("tap ButtonBlacklist"));
            }
        }

        [Fact]
        public void PickingAContactWhoseNumbersWouldPassTheLimitWarnsAndLeavesItUnpicked()
        {
            using (var phone = new TestPhone("contacts.txt", "Bob\t0402222222\t0503333333\nCid\t0404444444\n"))
            {
                phone.Start();
                phone.Run("tap ButtonAccept", "quit");
                // 999 stored numbers leave room for one more. A contact with two numbers would
                // reach 1001 and is refused, while a contact with one number fits at exactly 1000.
                new StorageAccessor().AddBlacklist(Enumerable.Range(0, 999).Select(i => new BlacklistItem { PhoneNumber = "0700" + i.ToString("000000") }).ToList());

                phone.Start();
                phone.Run("tap ButtonBlacklist", "menu 0", "ok");
                var picked = phone.Run("tap Bob");
                Assert.Contains("messagebox: Allowlist_Removed", picked);
                Assert.Contains("[ ] Bob", picked);
                Assert.Contains("[x] Cid", phone.Run("tap Cid"));
            }
        }

        [Fact]
        public void OpeningTheAddressBookAgainListsTheContactsAndBlocksTheTickedOnes()
        {
            using (var phone = new TestPhone("contacts.txt", "Anna\t0401111111\nBob\t0402222222\n"))
            {
                phone.Start();
                // The address book is opened twice: the first pick is added, and the second is
                // left with back. The next opening must list that second contact unticked, and
                // ticking it then gives 2/1000.
                phone.Run("tap ButtonAccept", "tap ButtonBlacklist", "menu 0", "tap Anna", "appbar 0", "menu 0", "tap Bob", "back");
                Assert.Contains("[ ] Bob", phone.Run("menu 0"));
                var list = phone.Run("tap Bob", "appbar 0");
                Assert.Contains("[Bob | 0402222222]", list);
                Assert.Contains("2/1000 numbers", list);
            }
        }
    }
}
