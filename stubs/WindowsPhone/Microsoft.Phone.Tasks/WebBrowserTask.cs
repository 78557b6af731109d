// Stand-in for Microsoft.Phone.Tasks.WebBrowserTask: the phone's browser, reported to the host.
using System;
using PhoneStandIn;

namespace Microsoft.Phone.Tasks
{
    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            if (Uri == null) throw new InvalidOperationException("WebBrowserTask.Uri is not set.");
            Device.Report("browser: " + Uri.OriginalString);
        }
    }
}
