// Stand-in for Microsoft.Phone.UserData.ContactsSearchEventArgs: the result of Contacts.SearchAsync.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.UserData
{
    public sealed class ContactsSearchEventArgs : EventArgs
    {
        internal ContactsSearchEventArgs(IEnumerable<Contact> results, string filter, FilterKind filterKind, object state)
        {
            Results = results;
            Filter = filter;
            FilterKind = filterKind;
            State = state;
        }

        public IEnumerable<Contact> Results { get; private set; }
        public string Filter { get; private set; }
        public FilterKind FilterKind { get; private set; }
        public object State { get; private set; }
    }
}
