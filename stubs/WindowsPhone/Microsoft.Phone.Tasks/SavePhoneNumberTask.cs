// Stand-in for Microsoft.Phone.Tasks.SavePhoneNumberTask: the app goes to the background while the number is saved
// into the phone folder's contacts.txt under the name the user would type (NameToSave), then resumes and completes.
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
            string number = PhoneNumber;
            string name = string.IsNullOrEmpty(NameToSave) ? "Contact " + number : NameToSave;
            NameToSave = null;
            Deployment.Current.Dispatcher.BeginInvoke(() => PhoneStandIn.Phone.Away(() => Save(name, number), () =>
            {
                var handler = Completed;
                if (handler != null) handler(this, new TaskEventArgs(TaskResult.OK));
            }));
        }

        private static void Save(string name, string number)
        {
            var lines = new List<string>(Device.ReadLines("contacts.txt"));
            // A number saved under an existing name joins that contact.
            int i = lines.FindIndex(l => l.Split('\t')[0].Trim() == name);
            if (i >= 0) lines[i] += "\t" + number;
            else lines.Add(name + "\t" + number);
            File.WriteAllLines(Device.PathOf("contacts.txt"), lines);
            Device.Report("contact saved: " + name + " " + number);
        }
    }
}
