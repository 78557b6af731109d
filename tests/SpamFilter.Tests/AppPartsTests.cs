/*
 * Tests app components directly, without the scripted phone: the URI mapper, feature checks keyed
 * to the service version in phone.txt, the status text converter, and the main page and profile
 * view models reading from AppData.StorageAccessor. The constructor points Device.Folder at a new
 * temporary folder and clears AppData and the static removed-number fields, so each test starts
 * from empty state. Dispose deletes that folder together with everything written into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.UI.Utils;
using Nokia.SpamFilter.UI.ViewModels;
using PhoneStandIn;
using Xunit;
using Res = Nokia.SpamFilter.UI.Resources.Resources;

namespace SpamFilter.Tests
{
    /// <summary>
    /// The app's own pieces around the pages: feature switches, the URI mapper, the status converter
    /// and the main page and profile view models.
    /// </summary>
    public class AppPartsTests : IDisposable
    {
        /// <summary>
        /// The number is given in digits only, and the profile test looks it up again written in a
        /// formatted form with a country prefix.
        /// </summary>
        private const string Number = "13800000001";

        public AppPartsTests()
        {
            // A Guid in N format gives a folder name without dashes that is unique for each test
            // instance.
            Device.Folder = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            AppData.Clear();
            AppData.PhoneBookContacts = new List<Contact>();
            // These statics hold the number last removed by the list view models and would
            // otherwise carry over between tests.
            BlacklistViewModel.RemovedBlacklistPhoneNumber = null;
            AllowedListViewModel.RemovedAllowedlistPhoneNumber = null;
        }

        public void Dispose()
        {
            Directory.Delete(Device.Folder, true);
        }

        /// <summary>
        /// Writes phone.txt and forgets the variant AppData has cached from an earlier phone.
        /// </summary>
        private static void Phone(params string[] settings)
        {
            File.WriteAllLines(Device.PathOf("phone.txt"), settings);
            // The field is private and static, so reflection needs the NonPublic and Static flags
            // and passes null as the target object.
            typeof(AppData).GetField("_isChinaVariant", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static string Ticks(int minutesAgo)
        {
            // Returns the UTC tick count as a string, the form the tests store in DateTime. For
            // example, minutesAgo 2 gives an older item than 1.
            return DateTime.UtcNow.AddMinutes(-minutesAgo).Ticks.ToString();
        }

        [Fact]
        public void UriMapperOpensProtocolLaunchesAndPassesOtherUris()
        {
            var mapper = new SpamFilterUriMapper();
            // Launch URIs carry the target percent-encoded, %3A being a colon. Unknown targets
            // fall back to the main page, and ordinary page URIs pass through unchanged with their
            // query.
            Func<string, string> map = s => mapper.MapUri(new Uri(s, UriKind.Relative)).OriginalString;

            Assert.Equal("/Views/BlockedCallsPage.xaml", map("/Protocol?encodedLaunchUri=nokiaspamfilter%3ABlockedCall"));
            Assert.Equal("/Views/BlockedThreadsPage.xaml", map("/Protocol?encodedLaunchUri=nokiaspamfilter%3ABlockedMessage"));
            Assert.Equal("/Views/MainPage.xaml", map("/Protocol?encodedLaunchUri=nokiaspamfilter%3AMainPage"));
            Assert.Equal("/Views/MainPage.xaml", map("/Protocol?encodedLaunchUri=nokiaspamfilter%3AOther"));
            Assert.Equal("/Views/AdvancedSettingPage.xaml", map("/Views/AdvancedSettingPage.xaml"));
            Assert.Equal("/Views/MainPage.xaml?BlockUnblockCallNumber=123", map("/Views/MainPage.xaml?BlockUnblockCallNumber=123"));
        }

        [Fact]
        public void FeaturesFollowServiceVersion()
        {
            // Version 0.9 reports Dependency but not LiveTile, while 1.0 drops Dependency and
            // supports AllowedList. Each Phone call clears the cached variant so the new file is
            // read.
            Phone("ServiceVersion=0.9");
            Assert.True(SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.Dependency));
            Assert.False(SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.LiveTile));

            Phone("ServiceVersion=1.0");
            Assert.False(SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.Dependency));
            Assert.True(SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.AllowedList));
        }

        [Fact]
        public void StatusTextTellsBlockListFromOtherBlocks()
        {
            var converter = new StatusToStringConverter();
            // Only the blacklist status gets the block list text. Any other value, null included,
            // gets the third-party text.
            Assert.Equal(Res.BlockedThreadsPage_Text_BlockedByblacklistOutgoing, converter.Convert("blacklist", null, null, null));
            Assert.Equal(Res.BlockedThreadsPage_Text_BlockedBy3rdOutgoing, converter.Convert("3rd", null, null, null));
            Assert.Equal(Res.BlockedThreadsPage_Text_BlockedBy3rdOutgoing, converter.Convert(null, null, null, null));
        }

        [Fact]
        public void MainPageCountsStoredCallsAndMessages()
        {
            AppData.StorageAccessor.AddBlockedCalls(new List<Call> { new Call { PhoneNumber = Number, DateTime = Ticks(1), BlockedBy = "blacklist" } });
            AppData.StorageAccessor.AddBlockedMessages(new List<Message>
            {
                new Message { PhoneNumber = Number, DateTime = Ticks(2), Content = "a", BlockedBy = "blacklist" },
                new Message { PhoneNumber = Number, DateTime = Ticks(3), Content = "b", BlockedBy = "blacklist" }
            });

            var viewModel = new MainPageViewModel();
            // One stored call selects the singular call text with 1, and two messages select the
            // plural SMS text with 2.
            viewModel.ReadCountStatus();

            Assert.Equal(string.Format(Res.MainPage_BlockedCallCount_Singular_Text, 1), viewModel.BlockedCallCountText);
            Assert.Equal(string.Format(Res.MainPage_BlockedSmsCount_Text, 2), viewModel.BlockedSmsCountText);
        }

        [Fact]
        public void ProfileThreadDateMatchesNumberFormsAndNumberlessMessages()
        {
            AppData.StorageAccessor.AddBlockedMessages(new List<Message>
            {
                new Message { PhoneNumber = Number, DateTime = Ticks(5), Content = "a", BlockedBy = "blacklist" },
                new Message { PhoneNumber = "", DateTime = Ticks(6), Content = "b", BlockedBy = "3rd" }
            });
            var profile = new ProfileViewModel();

            // A thread date is found for the number written with spaces, dashes and a +86 prefix.
            // The empty-number marker finds the message stored with an empty number, and an
            // unknown number gives an empty string.
            Assert.NotEqual(string.Empty, profile.GetThreadDatetime("+86 138-0000-0001"));
            Assert.NotEqual(string.Empty, profile.GetThreadDatetime(SpamFilterConstants.EmptyPhoneNumber));
            Assert.Equal(string.Empty, profile.GetThreadDatetime("13900000009"));

            profile.LoadData(SpamFilterConstants.EmptyPhoneNumber);
            // Loading the profile for the empty-number marker leaves TrustPhoneNumber false.
            Assert.False(profile.TrustPhoneNumber());
        }
    }
}
