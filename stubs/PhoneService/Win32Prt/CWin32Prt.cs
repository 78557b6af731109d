// Stand-in for the native phone helpers (Win32Prt.CWin32Prt): toasts go to the host, the China variant comes from a host setting.
using System;
using System.IO;
using PhoneStandIn;

namespace Nokia.SpamFilter.Win32Prt
{
    public static class CWin32Prt
    {
        /// <summary>The phone shows the toast outside the app: appended to toasts.txt and reported to the host (with its link).</summary>
        public static void ShowToast(Guid productId, string title, string content, string navUri)
        {
            File.AppendAllText(Device.PathOf("toasts.txt"), title + "\t" + content + "\t" + navUri + Environment.NewLine);
            Device.Report("toast: " + (title + " " + content).Trim() + (string.IsNullOrEmpty(navUri) ? "" : " -> " + navUri));
        }

        /// <summary>phone.txt ChinaVariant=true makes a China phone; without the setting it is not one.</summary>
        public static bool IsChinaVariant()
        {
            bool value;
            return bool.TryParse(Device.Setting("ChinaVariant"), out value) && value;
        }
    }
}
