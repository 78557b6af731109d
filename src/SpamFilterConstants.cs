/*
 * Constants and enums shared by the UI: list size limits, query-string keys and values, external
 * URI names, tile image paths and special number markers.
 */
namespace Nokia.SpamFilter.UI
{
    public class SpamFilterConstants
    {
        public enum FromWhereToProfile
        {
            BlackList,
            Allowlist,
            BlockCallList,
            BlockMsgList
        }

        public enum PhoneBookNumberstate
        {
            AddNumber,
            InAllowList,
            InBlackList,
            OneNumberInList,
            ListItemFull,
            SelectAll,
            UnSelectAll
        }

        public const int IDNull = -1;
        public const string EmptyPhoneNumber = "00000000000";

        /// <summary>
        /// Four limits of 1000 each. They are plain values, and nothing in this class enforces
        /// them.
        /// </summary>
        public const int MaximumBlacklistItem = 1000;
        public const int MaximumBlockedHistoryItem = 1000;
        public const int MaximumAllowedlistItem = 1000;
        public const int MaximumMissedHistoryItem = 1000;

        /// <summary>
        /// Lower-case boolean strings, unlike bool.ToString, which gives "True" and "False".
        /// </summary>
        public const string TrueString = "true";
        public const string FalseString = "false";

        // Mse message for external uri handler
        // Start
        public const string BlockedCallExternalUri = "nokiaspamfilter:BlockedCall";
        /// <summary>
        /// All three external URIs share the nokiaspamfilter: scheme.
        /// </summary>
        public const string BlockedMessageExternalUri = "nokiaspamfilter:BlockedMessage";
        public const string MainPageExternalUri = "nokiaspamfilter:MainPage";
        // End


        public const string PrivateNumber = "private";

        public const string UnknownNumber = "unknown";

        /// <summary>
        /// Relative image paths. AppData builds tile backgrounds from LiveTileUrl, LiveTileCallUrl
        /// and LiveTileSMSUrl with UriKind.Relative.
        /// </summary>
        public const string LiveTileUrl = "/Images/liveTile.png";
        public const string LiveTileAllowedUrl = "/Images/liveTileAllowed.png";
        public const string LiveTileSmallUrl = "/Images/liveTile_small.png";
        public const string LiveTileCallUrl = "/Images/liveTileCall.png";
        public const string LiveTileSmallCallUrl = "/Images/liveTileCall_small.png";
        public const string LiveTileSMSUrl = "/Images/liveTileSMS.png";
        public const string LiveTileSmallSMSUrl = "/Images/liveTileSMS_small.png";



        /// <summary>
        /// Query-string key and values for the phone book page. The values match the spellings of
        /// the InAllowList, InBlackList and SelectAll members of PhoneBookNumberstate.
        /// </summary>
        public const string PhoneBookQueryStringKey = "listname";

        public const string PhoneBookQueryStringAllowValue = "InAllowList";

        public const string PhoneBookQueryStringBlackValue = "InBlackList";

        public const string PhoneBookQueryStringAllowSelectAll = "SelectAll";

        public const string FromWhereToProfileKey = "FromWhereToProfile";

        
        public const string ExitAppKey = "ExitAppKey";
        public const string ExitAppValue = "ExitApp";
    }
}
