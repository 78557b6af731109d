using System;
using System.Windows.Navigation;

namespace Nokia.SpamFilter.UI
{
    /// <summary>
    /// Maps the protocol launches the phone delivers, such as
    /// "/Protocol?encodedLaunchUri=nokiaspamfilter%3ABlockedCall", to their pages. Every other URI,
    /// the call-history launch of MainPage included, passes through unchanged.
    /// </summary>
    public class SpamFilterUriMapper : UriMapperBase
    {
        private const string ProtocolPath = "/Protocol";
        private const string LaunchUriKey = "encodedLaunchUri=";

        public override Uri MapUri(Uri uri)
        {
            string source = uri.OriginalString;
            if (!source.StartsWith(ProtocolPath + "?", StringComparison.OrdinalIgnoreCase))
            {
                return uri;
            }

            string launchUri = string.Empty;
            foreach (string pair in source.Substring(ProtocolPath.Length + 1).Split('&'))
            {
                if (pair.StartsWith(LaunchUriKey, StringComparison.OrdinalIgnoreCase))
                {
                    launchUri = Uri.UnescapeDataString(pair.Substring(LaunchUriKey.Length));
                }
            }

            // Unknown launches open the main page, as a tap on the app tile would.
            if (launchUri.StartsWith(SpamFilterConstants.BlockedCallExternalUri, StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(Views.ViewPaths.BlockedCallsPagePath, UriKind.Relative);
            }
            if (launchUri.StartsWith(SpamFilterConstants.BlockedMessageExternalUri, StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(Views.ViewPaths.BlockedThreadsPagePath, UriKind.Relative);
            }
            return new Uri(AppData.LiveTileUri, UriKind.Relative);
        }
    }
}
