/*
 * Checks the blocked-messages screens: the threads page with one row per sender showing its newest
 * message, the thread page with a sender's messages, and the actions offered on each. NewPhone
 * writes a contact whose number carries a dash and a space while the messages use bare digits, a
 * keyword file, five messages and the service files, and puts the blocked number in the app's
 * store too. Most tests go through TestPhone commands and then check both the rendered text and
 * what StorageAccessor and the service files hold; the last one drives BlockedThreadsViewModel
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.UI.ViewModels;
using PhoneStandIn;
using Xunit;

namespace SpamFilter.Tests
{
    /// <summary>
    /// The blocked-messages screens: one row per sender, a sender's messages, and what the user does there.
    /// </summary>
    public class BlockedMessagesTests
    {
        private static TestPhone NewPhone()
        {
            // Ann's two messages are blocked by the list, the withheld and 0502222222 ones by the
            // keyword, and the 0603333333 message by nothing.
            var phone = new TestPhone("contacts.txt", "Ann\t040-111 1111\n", "keywords.txt", "prize\n", "sms.txt",
                "2024-05-01 10:00:00\t0401111111\tfirst from ann\n" +
                "2024-05-02 11:00:00\t\twin a prize now\n" +
                "2024-05-03 12:00:00\t0502222222\tcheap prize offer\n" +
                "2024-05-04 13:00:00\t0401111111\tsecond from ann\n" +
                "2024-05-05 09:00:00\t0603333333\thello friend\n");
            Directory.CreateDirectory(Path.Combine(phone.Folder, "service"));
            File.WriteAllText(Path.Combine(phone.Folder, "service/blacklist.txt"), "0401111111\n");
            File.WriteAllText(Path.Combine(phone.Folder, "service/settings.txt"), "BlacklistFilter=True\nKeywordsFilter=True\n");
            new StorageAccessor().AddBlacklist(new List<BlacklistItem> { new BlacklistItem { PhoneNumber = "0401111111" } });
            return phone;
        }

        private static IList<Message> Stored()
        {
            return new StorageAccessor().GetAllBlockedMessages();
        }

        private static string[] Lines(TestPhone phone, string file)
        {
            return phone.Read(file).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        [Fact]
        public void UserReadsDeletesTrustsBlocksAndMovesBlockedMessages()
        {
            using (var phone = NewPhone())
            {
                phone.Start();
                var threads = phone.Run("tap ButtonAccept", "tap ViewBlockedSMS");
                // The contact's formatted number still groups with the bare digits, so the row
                // shows the name.
                Assert.Contains("#0 [Ann | second from ann", threads);
                Assert.Contains("#1 [0502222222 | cheap prize offer", threads);
                Assert.Contains("#2 [Private number | win a prize now", threads);
                Assert.DoesNotContain("hello friend", threads);

                // opening a sender lists its messages and marks them read
                var thread = phone.Run("tap Ann");
                Assert.Contains("== BlockedMessagesInThreadPage", thread);
                Assert.Contains("Blocked by block list", thread);
                Assert.Contains("#0 second from ann", thread);
                Assert.Contains("#1 first from ann", thread);
                // Read state is stored as the strings "true" and "false"; opening one thread marks
                // only that sender's messages.
                Assert.All(Stored().Where(m => m.PhoneNumber == "0401111111"), m => Assert.Equal("true", m.HasBeenRead));
                Assert.Equal("false", Stored().Single(m => m.PhoneNumber == "0502222222").HasBeenRead);

                // the app bar unblocks, then blocks the sender again
                Assert.Contains("appbar: 0 [unblock]", thread);
                Assert.Contains("appbar: 0 [block]", phone.Run("appbar 0"));
                Assert.Empty(new StorageAccessor().GetAllBlacklist());
                Assert.Empty(Lines(phone, "service/blacklist.txt"));
                Assert.Contains("appbar: 0 [unblock]", phone.Run("appbar 0"));
                Assert.True(PhoneNumbersUtils.IsSameNumber("0401111111", new StorageAccessor().GetAllBlacklist().Single().PhoneNumber));
                Assert.Equal(new[] { "0401111111" }, Lines(phone, "service/blacklist.txt"));

                // delete one message
                Assert.Contains("context: 0 delete 1 move to messaging", phone.Run("hold first from ann"));
                thread = phone.Run("item 0");
                Assert.DoesNotContain("first from ann", thread);

                // a sender blocked by keyword is trusted, then blocked from the list
                threads = phone.Run("back");
                // The trailing newline proves trust number is the last item offered; menu indexes
                // are not contiguous, so later menus show 3 and 2 and the item command must use
                // the shown index.
                Assert.Contains("context: 0 delete 1 trust number\n", phone.Run("hold 0502222222"));
                phone.Run("item 1");
                Assert.Equal("0502222222", new StorageAccessor().GetAllWhitelist().Single().PhoneNumber);
                Assert.Equal(new[] { "0502222222" }, Lines(phone, "service/whitelist.txt"));
                // Once trusted, the sender is offered for the block list, and adding it there also
                // takes it out of the whitelist in both store and service file.
                Assert.Contains("context: 0 delete 3 add to block list\n", phone.Run("hold 0502222222"));
                phone.Run("item 3");
                Assert.Empty(new StorageAccessor().GetAllWhitelist());
                Assert.Empty(Lines(phone, "service/whitelist.txt"));
                Assert.Contains("0502222222", Lines(phone, "service/blacklist.txt"));
                Assert.Contains("context: 0 delete 2 unblock\n", phone.Run("hold 0502222222"));
                phone.Run("item 2");
                Assert.DoesNotContain("0502222222", Lines(phone, "service/blacklist.txt"));
                Assert.DoesNotContain(new StorageAccessor().GetAllBlacklist(), b => b.PhoneNumber == "0502222222");

                // the message without a number goes to the phone's inbox
                var privateThread = phone.Run("tap Private number");
                Assert.Contains("win a prize now", privateThread);
                Assert.Contains("context: 0 delete 1 move to messaging", phone.Run("hold win a prize now"));
                // Moving a thread's only message writes it to inbox.txt, closes the thread page
                // and removes that row from the threads page.
                var moved = phone.Run("item 1");
                Assert.Contains("* inbox:", moved);
                Assert.Contains("== BlockedThreadsPage", moved);
                Assert.Contains("\twin a prize now", phone.Read("inbox.txt"));
                Assert.DoesNotContain("Private number", moved);

                // delete a thread
                phone.Run("hold 0502222222");
                threads = phone.Run("item 0");
                Assert.DoesNotContain("0502222222", threads);
                phone.Run("quit");

                // Starting at the threads page after quit shows only what the store kept: one
                // message from Ann.
                threads = phone.Start("/Views/BlockedThreadsPage.xaml");
                Assert.Contains("#0 [Ann | second from ann", threads);
                Assert.DoesNotContain("#1", threads);
                Assert.Equal(new[] { "second from ann" }, Stored().Select(m => m.Content));

                // delete all
                threads = phone.Run("menu 0");
                Assert.DoesNotContain("#0", threads);
                phone.Run("quit");
                Assert.Empty(Stored());
                Assert.DoesNotContain("#0", phone.Start("/Views/BlockedThreadsPage.xaml"));
            }
        }

        [Fact]
        public void MessagesBlockedWhileAThreadIsOpenComeInNewestFirst()
        {
            using (var phone = NewPhone())
            {
                phone.Start();
                // The 0502222222 thread stays open while two more messages arrive, one blocked by
                // the list and one by the keyword.
                phone.Run("tap ButtonAccept", "tap ViewBlockedSMS", "tap 0502222222");
                File.AppendAllText(Path.Combine(phone.Folder, "sms.txt"),
                    "2024-05-06 10:05:00\t0401111111\tann again\n2024-05-06 10:06:00\t0704444444\tprize draw\n");
                // Going back merges them in newest first, and Ann's row moves up with its newer
                // text instead of appearing twice.
                var threads = phone.Run("back");
                Assert.Contains("#0 [0704444444 | prize draw", threads);
                Assert.Contains("#1 [Ann | ann again", threads);
                Assert.Contains("#2 [0502222222 | cheap prize offer", threads);
            }
        }

        [Fact]
        public void DeletingTheTwoNewestMessagesShowsTheThirdOnTheThreadRow()
        {
            using (var phone = NewPhone())
            {
                File.AppendAllText(Path.Combine(phone.Folder, "sms.txt"), "2024-05-06 10:00:00\t0401111111\tthird from ann\n");
                phone.Start();
                // The thread is opened, left and reopened before its two newest messages are
                // deleted; the thread row must then fall back to the oldest remaining message.
                phone.Run("tap ButtonAccept", "tap ViewBlockedSMS", "tap Ann", "back", "tap Ann");
                phone.Run("hold third from ann", "item 0", "hold second from ann", "item 0");
                Assert.Contains("#0 [Ann | first from ann", phone.Run("back"));
            }
        }

        [Fact]
        public void MergingNewMessagesAfterAFullLoadShowsEachMessageOnce()
        {
            // Uses the view model without TestPhone, so it sets Device.Folder and clears AppData
            // by hand and gives it an empty contact list.
            Device.Folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Device.Folder, "service"));
            AppData.Clear();
            AppData.PhoneBookContacts = new List<Contact>();
            try
            {
                File.WriteAllText(Device.PathOf("service/settings.txt"), "KeywordsFilter=True\n");
                File.WriteAllText(Device.PathOf("keywords.txt"), "prize\n");
                File.WriteAllText(Device.PathOf("sms.txt"), "2024-05-01 10:00:00\t0401111111\tprize one\n2024-05-02 10:00:00\t\tprize two\n");
                var viewModel = new BlockedThreadsViewModel();
                // LoadData reads both keyword messages; AddNewThreads must then add only the
                // third, giving each row once, newest first.
                viewModel.LoadData();
                File.AppendAllText(Device.PathOf("sms.txt"), "2024-05-03 10:00:00\t0502222222\tprize three\n");
                viewModel.AddNewThreads();
                Assert.Equal(new[] { "prize three", "prize two", "prize one" }, viewModel.BlockedThreads.Select(t => t.Text));
            }
            finally
            {
                // Runs in finally so the folder is removed even when the assertion fails.
                Directory.Delete(Device.Folder, true);
            }
        }
    }
}
