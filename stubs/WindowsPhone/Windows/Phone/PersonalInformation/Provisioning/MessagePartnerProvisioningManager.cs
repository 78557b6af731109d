// Stand-in for Windows.Phone.PersonalInformation.Provisioning.MessagePartnerProvisioningManager: puts an SMS
// into the phone's messaging inbox, the phone folder's inbox.txt ("time<TAB>sender<TAB>body" a line, line breaks as \n).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using PhoneStandIn;

namespace Windows.Phone.PersonalInformation.Provisioning
{
    public static class MessagePartnerProvisioningManager
    {
        /// <summary>Writes the message at once; the returned task completes later on the UI thread, as the phone's call does.</summary>
        public static Task ImportSmsToSystemAsync(bool incoming, bool read, string body, string sender,
            IReadOnlyList<string> recipients, DateTimeOffset deliveryTime)
        {
            string text = body.Replace("\r\n", "\n").Replace("\n", "\\n").Replace("\t", " ");
            File.AppendAllLines(Device.PathOf("inbox.txt"), new[] { deliveryTime.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + sender + "\t" + text });
            Device.Report("inbox: " + sender + ": " + text);
            var done = new TaskCompletionSource<bool>();
            Deployment.Current.Dispatcher.BeginInvoke(() => done.SetResult(true));
            return done.Task;
        }
    }
}
