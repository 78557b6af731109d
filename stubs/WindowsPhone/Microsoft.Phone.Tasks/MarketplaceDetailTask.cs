// Stand-in for Microsoft.Phone.Tasks.MarketplaceDetailTask: the store's product page, reported to the host.
using PhoneStandIn;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType { Applications = 1 }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Device.Report("marketplace: " + ContentIdentifier);
        }
    }
}
