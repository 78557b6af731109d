// Stand-in for Microsoft.Phone.Tasks.PhoneCallTask: the phone's call prompt, reported to the host.
using PhoneStandIn;

namespace Microsoft.Phone.Tasks
{
    public sealed class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }

        public void Show()
        {
            Device.Report("phone call: " + PhoneNumber + (string.IsNullOrEmpty(DisplayName) ? "" : " (" + DisplayName + ")"));
        }
    }
}
