/*
 * Static facade the UI calls for spam-filter data and shell services. List reads, counts and
 * membership checks go straight to a shared StorageAccessor made in the static constructor.
 * Blocked-call and blocked-message reads first make a prepare call on the lazily connected
 * RpcClient and then read storage. Clear drops that connection and the phone book contacts, so the
 * next RpcClient access connects again. The rest holds theme colors, phone-number lookups, id
 * string joins, a visual-tree search, and creation or removal of Start tiles, which are told apart
 * only by their three navigation URIs.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using Nokia.SpamFilter.Common;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.RpcClientPrt;
using Nokia.SpamFilter.UI.Models;
using Nokia.SpamFilter.Win32Prt;
using Nokia.SpamFilter.UI.Resources;


using Microsoft.Phone.Tasks;
using Nokia.SpamFilter.UI.Utils;

namespace Nokia.SpamFilter.UI
{
    public class AppData
    {
        /// <summary>
        /// Tiles are recognized by these exact strings. LiveTileExists and DeleteLiveTile compare
        /// them with each tile's NavigationUri.OriginalString, so a changed value no longer finds
        /// tiles pinned with the old one.
        /// </summary>
        public const string LiveTileUri = "/Views/MainPage.xaml";
        public const string LiveTileUriCall = "/Views/BlockedCallsPage.xaml";
        public const string LiveTileUriSMS = "/Views/BlockedThreadsPage.xaml";
        /// <summary>
        /// Null until IsChinaVariant first asks the native layer; after that it holds the cached
        /// answer for the rest of the process.
        /// </summary>
        private static bool? _isChinaVariant = null;
        #region
        //rpc get data interface
        public static IList<BlacklistItem> RawBlacklist
        {
            // Each read asks StorageAccessor again and returns its list, and nothing is cached
            // here. The whitelist, allowlist and new-blocked flag properties work the same way.
            get
            {
                return StorageAccessor.GetAllBlacklist();
            }
        }

        public static IList<WhitelistItem> RawWhitelist
        {
            get
            {
                return StorageAccessor.GetAllWhitelist();
            }
        }

        public static IList<AllowListItem> RawAllowlist
        {
            get
            {
                return StorageAccessor.GetAllAllowlist();
            }
        }

        public static bool HasNewBlockedMessages
        {
            get
            {
                return StorageAccessor.IsHasNewBlockedMessage();
            }
        }

        public static bool HasNewBlockedCalls
        {
            get
            {
                return StorageAccessor.IsHasNewBlockedCall();
            }
        }

        public static IList<Message> RawBlockedMessages
        {
            get
            {
                // The RPC prepare call comes before the storage read, and its result is not used.
                // Getting RpcClient may throw if connecting fails, and then no list is returned.
                bool isSucceed = RpcClient.PrepareToReadBlockedMessage();
                return StorageAccessor.GetAllBlockedMessages();
            }
        }

        /// <summary>
        /// Runs the prepare-then-read sequence for calls and then for messages, returning nothing
        /// to the caller.
        /// </summary>
        public static void SyncBlockedCallAndSMS()
        {
            {
                RpcClient.PrepareToReadBlockedCall();
                IList<Call> blockedCalls = StorageAccessor.GetAllBlockedCalls();

                bool hasBlockedMsgCountIncreased = RpcClient.PrepareToReadBlockedMessage();
                IList<Message> blockedMessage = StorageAccessor.GetAllBlockedMessages();
            }
        }

        public static IList<Call> RawBlockedCalls
        {
            get
            {
                // Same order as RawBlockedMessages: the RPC prepare call first, then the storage
                // read.
                bool hasBlockedCallCountIncreased = RpcClient.PrepareToReadBlockedCall();
                return StorageAccessor.GetAllBlockedCalls();
            }
        }

        /// <summary>
        /// Set by callers and cleared by Clear. GetContact needs it assigned, since LINQ over a
        /// null list throws ArgumentNullException.
        /// </summary>
        public static IList<Contact> PhoneBookContacts { get; set; }
        #endregion


        /// <summary>
        /// Popup and page background colors for light and dark themes, all fully opaque: gray 218
        /// and gray 31 for popups, white and black for pages.
        /// </summary>
        public static Color LightPopupBackground
        {
            get
            {
                return Color.FromArgb(255, 218, 218, 218);
            }
        }

        public static Color DarkPopupBackground
        {
            get
            {
                return Color.FromArgb(255, 31, 31, 31);
            }
        }

        public static Color LightBackground
        {
            get
            {
                return Color.FromArgb(255, 255, 255, 255);
            }
        }

        public static Color DarkBackground
        {
            get
            {
                return Color.FromArgb(255, 0, 0, 0);
            }
        }

        /// <summary>
        /// Runs before any static member of AppData is first used, so StorageAccessor is set for
        /// every call. Its public setter lets callers swap it.
        /// </summary>
        static AppData()
        {
            StorageAccessor = new StorageAccessor();
        }

        public static StorageAccessor StorageAccessor { get; set; }

        /// <summary>
        /// Connects once, on first access; if the instance call or Connect throws, the error is
        /// passed on to the caller and the next access tries again.
        /// </summary>
        public static RpcClient RpcClient
        {
            get
            {
                try
                {
                    // A client is created and connected on the first access, and again after a
                    // failed attempt or after Clear.
                    if (_rpcClient == null)
                    {
                        _rpcClient = RpcClient.Instance();
                        _rpcClient.Connect();
                    }
                }
                catch
                {
                    _rpcClient = null;
                    throw;
                }
                return _rpcClient;
            }
        }

        /// <summary>
        /// Null means no connected client. It is set only inside this class: by the RpcClient
        /// getter, its catch and Clear.
        /// </summary>
        private static RpcClient _rpcClient ;

        public static bool SearchCompleted { get; set; }

        /// <summary>
        /// These five membership checks hand the number unchanged to StorageAccessor, which decides
        /// how numbers are matched.
        /// </summary>
        public static bool InBlacklist(string phoneNumber)
        {
            return StorageAccessor.InBlacklist(phoneNumber);
        }

        public static bool InAllowlist(string phoneNumber)
        {
            return StorageAccessor.InAllowlist(phoneNumber);
        }

        public static bool InBlacklistMDTM(string phoneNumber)
        {
            return StorageAccessor.InBlacklistMDTM(phoneNumber);
        }

        public static bool InAllowlistMDTM(string phoneNumber)
        {
            return StorageAccessor.InAllowlistMDTM(phoneNumber);
        }

        public static bool InWhitelist(string phoneNumber)
        {
            return StorageAccessor.InWhitelist(phoneNumber);
        }

        /// <summary>
        /// Returns the first contact with any number that IsSameNumber accepts with 7 as its first
        /// argument, or null if no contact matches.
        /// </summary>
        public static Contact GetContact(string phoneNumber)
        {
            return PhoneBookContacts.FirstOrDefault(c => c.PhoneNumbers.Any((PhoneNumber pn) => PhoneNumbersUtils.IsSameNumber(7, pn.Number, phoneNumber)));
        }

        /// <summary>
        /// When one of the contact's numbers matches through two-argument IsSameNumber, returns
        /// that number as the contact stores it; otherwise returns the given number unchanged.
        /// </summary>
        public static string GetNumberInPhoneBook(Contact contact, string number)
        {
            PhoneNumber phoneNumber= contact.PhoneNumbers.FirstOrDefault((PhoneNumber pn) => PhoneNumbersUtils.IsSameNumber(pn.Number, number));
            if (phoneNumber != null)
            {
                return phoneNumber.Number;
            }
            return number;
        }

        public static string GetLocation(string number)
        {
            try
            {
                // Region and operator are joined with a space and trimmed, and a null part
                // concatenates as empty. A region "A" with an empty operator gives "A" with no
                // stray space. If both parts are empty the result is "", which yields the
                // no-result text.
                string location = RpcClient.GetRegionInfo(number) + " " + RpcClient.GetOperatorName(number);
                location = location.Trim();
                return string.IsNullOrEmpty(location) ? Nokia.SpamFilter.UI.Resources.Resources.Common_Text_No_Result : location;
            }
            catch
            {
                // Any failure, including a failed connection, gives the no-result text instead of
                // an exception.
                return Nokia.SpamFilter.UI.Resources.Resources.Common_Text_No_Result;
            }
        }

        public static int GetBlacklistAmount()
        {
            return AppData.StorageAccessor.GetBlacklistCount();
        }

        public static int GetAllowlistAmount()
        {
            return AppData.StorageAccessor.GetAllowlistCount();
        }

        /// <summary>
        /// A Disconnect failure is swallowed, and the client reference is set to null either way,
        /// so the next RpcClient access builds and connects a new one.
        /// </summary>
        public static void Clear()
        {
            try
            {
                if (_rpcClient != null)
                {
                    _rpcClient.Disconnect();
                }
            }
            catch
            {
                _rpcClient = null;
            }
            _rpcClient = null;
            PhoneBookContacts = null;
        }

        #region Live Tile
        /// <summary>
        /// Updates only the title of the first entry in ShellTile.ActiveTiles, the app's primary
        /// tile. The flag chooses between two resource-string references.
        /// </summary>
        public static void SetShellTile(bool enableBlacklistFiltering)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null)
            {
                string title = string.Empty;
                if (enableBlacklistFiltering)
                    title = "@Resources\\AppResLib.dll,-202";
                if (!enableBlacklistFiltering)
                    title = "@Resources\\AppResLib.dll,-201";

                ShellTile appTile = tile;
                StandardTileData data = new StandardTileData
                {
                    Title = title,
                };
                appTile.Update(data);
            }
        }

        /// <summary>
        /// Reads the manifest on every call and returns Guid.Empty when the ProductID attribute is
        /// missing, empty or not a valid GUID.
        /// </summary>
        public static Guid GetId()
        {
            Guid prodId = Guid.Empty;
            XDocument manifest = XDocument.Load("WMAppManifest.xml");
            var attribute = manifest.Root.Element("App").Attribute("ProductID");
            if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
            {
                // Guid.Parse throws an exception when the product id is undefined
                // however Guid.TryParse will not
                Guid.TryParse(attribute.Value, out prodId);
            }
            return prodId;
        }

        /// <summary>
        /// The product id comes from GetId, so each toast reloads the manifest.
        /// </summary>
        public static void SendToast(string toastTitle, string toastContent, string uri)
        {
            Win32Prt.CWin32Prt.ShowToast(GetId(), toastTitle, toastContent, uri);
        }

        /// <summary>
        /// Puts a comma after every id except the last, which is found by position. Ids 4, 9 and 12
        /// give "4,9,12", one id gives just that id, and an empty list gives an empty string.
        /// </summary>
        public static string BuildMessageIdString(IList<Message> messages)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (var msg in messages)
            {
                if (i != messages.Count() - 1)
                {
                    sb.Append(msg.Id + ",");
                }
                else
                {
                    sb.Append(msg.Id);
                }
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same comma join as BuildMessageIdString, applied to call ids.
        /// </summary>
        public static string BuildCallIdString(IList<Call> calls)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (var call in calls)
            {
                if (i != calls.Count() - 1)
                {
                    sb.Append(call.Id + ",");
                }
                else
                {
                    sb.Append(call.Id);
                }
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Depth-first search that tests each child before descending into it and finishes an
        /// earlier child's subtree before trying later siblings. The parent itself is never tested,
        /// and null means no match.
        /// </summary>
        public static T FindFirstElementInVisualTree<T>(DependencyObject parentElement) where T : DependencyObject
        {
            var count = VisualTreeHelper.GetChildrenCount(parentElement);
            if (count == 0)
                return null;

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parentElement, i);

                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    var result = FindFirstElementInVisualTree<T>(child);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Semicolon join with no trailing separator: "111" and "222" give "111;222", and an empty
        /// list gives an empty string.
        /// </summary>
        public static string BuildPhoneNumberString(IList<string> numbers)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (var number in numbers)
            {
                if (i == numbers.Count() - 1)
                {
                    sb.Append(number);
                }
                else
                {
                    sb.Append(number + ";");
                }
                i++;
            }
            return sb.ToString();

        }

        public static string NormalizePhoneNumber(string sPhoneNumber)
        {
            return sPhoneNumber;
        }

        #region Live Tile

        /// <summary>
        /// Returns true as soon as a tile for the main, blocked-calls or blocked-messages page is
        /// found, checked in that order.
        /// </summary>
        public static bool IsAnyLiveTileCreated()
        {
            if (LiveTileExists(AppData.LiveTileUri))
            {
                return true;
            }
            if (LiveTileExists(AppData.LiveTileUriCall))
            {
                return true;
            }
            if (LiveTileExists(AppData.LiveTileUriSMS))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of the whole OriginalString, so
        /// "/Views/MainPage.xaml?x=1" does not match "/Views/MainPage.xaml".
        /// </summary>
        public static bool LiveTileExists(string uri)
        {
            bool exists = false;
            var tiles = ShellTile.ActiveTiles;
            foreach (var t in tiles)
            {
                var tileUri = t.NavigationUri;
                if (tileUri.OriginalString.Equals(uri))
                {
                    exists = true;
                    break;
                }
            }
            return exists;
        }

        /// <summary>
        /// Pins the main-page tile only if none is pinned yet. The badge is the sum of calls and
        /// messages, capped at 99 and left unset at zero or below; 70 calls and 40 messages give
        /// 99. Negative counts are raised to zero only after the badge is computed, so -1 calls
        /// with 5 messages give badge 4 but back text built from 0 calls.
        /// </summary>
        public static void CreateLiveTile(int numberOfBlockedCall, int numberOfBlockedSms)
        {
             
            if (!LiveTileExists(AppData.LiveTileUri))
            {
                Uri tileUri = new Uri(LiveTileUri, UriKind.RelativeOrAbsolute);
                var tileContentImage = new Uri(SpamFilterConstants.LiveTileUrl, UriKind.Relative);
                StandardTileData initTile = new StandardTileData
                {
                    Title = Nokia.SpamFilter.UI.Resources.Resources.LiveTile_Title,
                    BackTitle = Nokia.SpamFilter.UI.Resources.Resources.LiveTile_Title,
                    BackgroundImage = tileContentImage
                };

                int badgeCount = numberOfBlockedCall + numberOfBlockedSms;

                if (badgeCount > 0)
                {
                    if (badgeCount > 99)
                    {
                        badgeCount = 99;
                    }

                    initTile.Count = badgeCount;
                }

                if (numberOfBlockedCall < 0)
                {
                    numberOfBlockedCall = 0;
                }

                if (numberOfBlockedSms < 0)
                {
                    numberOfBlockedSms = 0;
                }

                StringBuilder sbHasSMSAndCall = new StringBuilder();
                // Exactly one blocked call selects the singular format, which receives only the
                // message count. Any other call count uses the plural format, with messages as {0}
                // and calls as {1}.
                if(numberOfBlockedCall==1)
                {
                    sbHasSMSAndCall.Append(
                        string.Format(
                            Nokia.SpamFilter.UI.Resources.Resources.LiveTile_Blocked_Singular,
                              numberOfBlockedSms));
                }
                else
                {
                    sbHasSMSAndCall.Append(
                        string.Format(
                            Nokia.SpamFilter.UI.Resources.Resources.LiveTile_Blocked,
                                numberOfBlockedSms, numberOfBlockedCall));
                }

               
               string backContent = sbHasSMSAndCall.ToString();
                if (!string.IsNullOrEmpty(backContent))
                    initTile.BackContent = backContent;

                ShellTile.Create(tileUri, initTile);
            }

        }

        /// <summary>
        /// Pins the blocked-calls tile if it is absent, with the same capped badge as
        /// CreateLiveTile but no back side.
        /// </summary>
        public static void CreateLiveTileCall(int numberOfBlockedCall)
        {
            if (!LiveTileExists(AppData.LiveTileUriCall))
            {
                Uri tileUri = new Uri(LiveTileUriCall, UriKind.RelativeOrAbsolute);

                StandardTileData initTile = new StandardTileData
                {
                    Title = Nokia.SpamFilter.UI.Resources.Resources.LiveTile_TitleCall,
                    BackgroundImage = new Uri(SpamFilterConstants.LiveTileCallUrl, UriKind.Relative)
                };

                int badgeCount = numberOfBlockedCall;
                if (badgeCount > 0)
                {
                    if (badgeCount > 99)
                    {
                        badgeCount = 99;
                    }

                    initTile.Count = badgeCount;
                }
                ShellTile.Create(tileUri, initTile);
            }

        }

        /// <summary>
        /// Pins the blocked-messages tile if it is absent, with the badge capped the same way.
        /// </summary>
        public static void CreateLiveTileSMS(int numberOfBlockedSms)
        {
            if (!LiveTileExists(AppData.LiveTileUriSMS))
            {
                Uri tileUri = new Uri(LiveTileUriSMS, UriKind.RelativeOrAbsolute);

                StandardTileData initTile = new StandardTileData
                {
                    Title = Nokia.SpamFilter.UI.Resources.Resources.LiveTile_TitleSMS,
                    BackgroundImage = new Uri(SpamFilterConstants.LiveTileSMSUrl, UriKind.Relative)
                };

                int badgeCount = numberOfBlockedSms;
                if (badgeCount > 0)
                {
                    if (badgeCount > 99)
                    {
                        badgeCount = 99;
                    }

                    initTile.Count = badgeCount;
                }
                ShellTile.Create(tileUri, initTile);
            }

        }

        /// <summary>
        /// Removes only the first tile pointing at the main page; call and message tiles stay
        /// pinned.
        /// </summary>
        public static void DeleteLiveTile()
        {
            var tiles = ShellTile.ActiveTiles;
            foreach (var t in tiles)
            {
                var tileUri = t.NavigationUri;
                if (tileUri.OriginalString.Equals(AppData.LiveTileUri))
                {
                    t.Delete();
                    break;
                }
            }
        }

        #endregion
        #endregion

        //<Feature name="ChinaVariantInterface">
        public static bool IsChinaVariant()
        {
            // The native check runs once per process, and later calls return the cached value.
            if (_isChinaVariant == null)
            {
                _isChinaVariant = Nokia.SpamFilter.Win32Prt.CWin32Prt.IsChinaVariant();
            }
            return _isChinaVariant ?? false;
        }

        /// <summary>
        /// Copies Major and Minor from the RPC's VersionInfo; connection errors from RpcClient
        /// propagate to the caller.
        /// </summary>
        public static RpcInterfaceVersion GetRpcInterfaceVersion()
        {
            VersionInfo ver = RpcClient.GetRpcInterfaceVersionEx();
            return new RpcInterfaceVersion()
            {
                Major = ver.Major,
                Minor = ver.Minor
            };
        }

        /// <summary>
        /// A reported version of 0.0 means not launched, and any other pair counts as launched.
        /// </summary>
        public static bool IsOBALaunched()
        {
            VersionInfo ver = RpcClient.GetRpcInterfaceVersionEx();
            if (ver.Major == 0 && ver.Minor == 0)
            {
                return false;//Phone webapp was not launched yet because OBA was just installed.
            }
            return true;
        }
        //</Feature>

     

  

       
    }
}
