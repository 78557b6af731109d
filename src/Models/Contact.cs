/*
 * Holds a phone-book contact and supplies its display name, a first-letter group key and a
 * comparison for sorting contacts by display name.
 */
using System;
using System.Collections.Generic;

namespace Nokia.SpamFilter.UI.Models
{
    public class Contact
    {
        public string Name { get; set; }

        public IList<PhoneNumber> PhoneNumbers { get; set; }

        /// <summary>
        /// Falls back to the phone number only when Name is null or empty and there is exactly one
        /// number, and PhoneNumbers is read only in that case. Otherwise Name is returned even if
        /// it is empty.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(this.Name) && this.PhoneNumbers.Count == 1)
                {
                    return this.PhoneNumbers[0].Number;
                }
                return this.Name;
            }
        }

        public string Margin
        {
            get
            {
                if (!string.IsNullOrEmpty(Name) && Name.Contains("Ť"))
                {
                    return "10,-5, 0,10";
                }
                return "10,-15, 0, 10";
            }
        }

        /// <summary>
        /// Returns the lower-cased first character of DisplayName, and anything outside a to z
        /// gives "#". For example, "Bob" yields "b" and "5551234" yields "#". An empty or null
        /// DisplayName throws.
        /// </summary>
        public static string GetFirstNameKey(Contact contact)
        {
            char key = char.ToLower(contact.DisplayName[0]);
            if (key < 'a' || key > 'z')
            {//first char is '#'
                if (key >= '1' || key <= '9')
                {
                    key = '#';
                }
            }
            return new string(key, 1);
        }

        /// <summary>
        /// Both arguments must be Contact instances, and string.CompareTo compares using the
        /// current culture.
        /// </summary>
        public static int CompareByDisplayName(object first, object second)
        {
            Contact phoneBookPeople1 = (Contact)first;
            Contact phoneBookPeople2 = (Contact)second;


            return phoneBookPeople1.DisplayName.CompareTo(phoneBookPeople2.DisplayName);
        }
    }
}
