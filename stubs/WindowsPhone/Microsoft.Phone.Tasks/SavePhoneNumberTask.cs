// Stand-in for Microsoft.Phone.Tasks.SavePhoneNumberTask: saves the number into the phone folder's
// contacts.txt under the name the user would type (NameToSave), then completes on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using PhoneStandIn;

namespace Microsoft.Phone.Tasks
{
    public sealed class SavePhoneNumberTask
    {
        /// <summary>Stand-in only: the contact name the user types in the save dialog; used once, then cleared.</summary>
        public static string NameToSave;

        public string PhoneNumber { get; set; }

        public event EventHandler<TaskEventArgs> Completed;

        public void Show()
        {
            string name = string.IsNullOrEmpty(NameToSave) ? "Contact " + PhoneNumber : NameToSave;
            NameToSave = null;
            var lines = new List<string>(Device.ReadLines("contacts.txt"));
            // A number saved under an existing name joins that contact.
            int i = lines.FindIndex(l => l.Split('\t')[0].Trim() == name);
            if (i >= 0) lines[i] += "\t" + PhoneNumber;
            else lines.Add(name + "\t" + PhoneNumber);
            File.WriteAllLines(Device.PathOf("contacts.txt"), lines);
            Device.Report("contact saved: " + name + " " + PhoneNumber);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var handler = Completed;
                if (handler != null) handler(this, new TaskEventArgs(TaskResult.OK));
            });
        }
    }
}
