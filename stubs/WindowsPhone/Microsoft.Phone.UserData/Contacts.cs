// Stand-in for Microsoft.Phone.UserData.Contacts: searches the phone's address book, the phone folder's
// contacts.txt ("Display Name<TAB>number[<TAB>number...]" a line), and answers later on the UI thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using PhoneStandIn;

namespace Microsoft.Phone.UserData
{
    public enum FilterKind { None, DisplayName, PhoneNumber, EmailAddress, PinnedToStart, Identifier }

    public sealed class Contacts
    {
        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

        /// <summary>None (with any filter) returns every contact; the address book holds no e-mail, pins or ids.</summary>
        public void SearchAsync(string filter, FilterKind filterKind, object state)
        {
            var results = ReadAll().Where(c => Matches(c, filter ?? string.Empty, filterKind)).ToList();
            var args = new ContactsSearchEventArgs(results, filter, filterKind, state);
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var handler = SearchCompleted;
                if (handler != null) handler(this, args);
            });
        }

        internal static List<Contact> ReadAll()
        {
            var contacts = new List<Contact>();
            foreach (var line in Device.ReadLines("contacts.txt"))
            {
                var fields = line.Split('\t');
                if (fields[0].Trim().Length == 0) continue;
                contacts.Add(new Contact(fields[0].Trim(), fields.Skip(1).Select(n => n.Trim()).Where(n => n.Length > 0)
                    .Select(n => new ContactPhoneNumber(n)).ToList()));
            }
            return contacts;
        }

        private static bool Matches(Contact contact, string filter, FilterKind kind)
        {
            switch (kind)
            {
                case FilterKind.None:
                    return true;
                case FilterKind.DisplayName:
                    // A name matches when one of its words starts with the filter.
                    return contact.DisplayName.Split(' ').Any(w => CultureInfo.CurrentCulture.CompareInfo
                        .IsPrefix(w, filter, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace));
                case FilterKind.PhoneNumber:
                    string digits = new string(filter.Where(char.IsDigit).ToArray());
                    return digits.Length > 0 && contact.PhoneNumbers.Any(n =>
                        new string(n.PhoneNumber.Where(char.IsDigit).ToArray()).EndsWith(digits));
                default:
                    return false;
            }
        }
    }
}
