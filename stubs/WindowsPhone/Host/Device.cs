// Stand-in glue: what the phone itself holds for the app. The host (stubs/PhoneHost) sets it up;
// the stand-ins of the phone's services read and report through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace PhoneStandIn
{
    public static class Device
    {
        private static string _folder;

        /// <summary>The phone folder: address book, incoming calls and SMS, tiles, toasts, the service's rules.</summary>
        public static string Folder
        {
            get
            {
                if (_folder == null) Folder = Path.Combine(Directory.GetCurrentDirectory(), "phone");
                return _folder;
            }
            set { _folder = Path.GetFullPath(value); Directory.CreateDirectory(_folder); }
        }

        public static string PathOf(string fileName) { return Path.Combine(Folder, fileName); }

        /// <summary>Lines of a phone-folder file, or none when it does not exist.</summary>
        public static string[] ReadLines(string fileName)
        {
            var path = PathOf(fileName);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        /// <summary>A host setting from the phone folder's phone.txt (key=value lines), or null.</summary>
        public static string Setting(string key)
        {
            foreach (var line in ReadLines("phone.txt"))
            {
                int i = line.IndexOf('=');
                if (i > 0 && line.Substring(0, i).Trim() == key) return line.Substring(i + 1).Trim();
            }
            return null;
        }

        /// <summary>What the phone shows or opens outside the app (calls, browser, toasts, ...).</summary>
        public static event Action<string> Reported;

        public static void Report(string what)
        {
            Reports.Add(what);
            var handler = Reported;
            if (handler != null) handler(what);
        }

        public static readonly List<string> Reports = new List<string>();

        /// <summary>Answers MessageBox.Show; the host asks the user, tests queue answers.</summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> AnswerMessageBox;
    }
}
