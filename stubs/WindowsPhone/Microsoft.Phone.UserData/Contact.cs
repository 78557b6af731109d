// Stand-in for Microsoft.Phone.UserData.Contact and ContactPhoneNumber: one address-book entry and its numbers.
using System.Collections.Generic;

namespace Microsoft.Phone.UserData
{
    /// <summary>
    /// The phone's Contact and ContactPhoneNumber carry far more, such as e-mail addresses,
    /// accounts and the number's Kind.
    /// </summary>
    public sealed class Contact
    {
        internal Contact(string displayName, IEnumerable<ContactPhoneNumber> phoneNumbers)
        {
            DisplayName = displayName;
            PhoneNumbers = phoneNumbers;
        }

        public string DisplayName { get; private set; }
        public IEnumerable<ContactPhoneNumber> PhoneNumbers { get; private set; }
    }

    public sealed class ContactPhoneNumber
    {
        internal ContactPhoneNumber(string phoneNumber) { PhoneNumber = phoneNumber; }

        public string PhoneNumber { get; private set; }
    }
}
