using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Nokia.SpamFilter.DataAccess
{
    public static class PhoneNumbersUtils
    {
        /// <summary>
        /// Keeps digits and the dial characters '+', '*' and '#'; null stays null.
        /// </summary>
        public static string RemovePhoneNumberSymbol(string phoneNumber)
        {
            if (phoneNumber == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            foreach (char c in phoneNumber)
            {
                if (char.IsDigit(c) || c == '+' || c == '*' || c == '#')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static List<string> RemovePhoneNumbersSymbol(List<string> phoneNumbers)
        {
            return phoneNumbers == null ? null : phoneNumbers.Select(RemovePhoneNumberSymbol).ToList();
        }

        /// <summary>
        /// An empty number or "private" is a withheld one.
        /// </summary>
        public static bool IsPrivateNumber(string phoneNumber)
        {
            return string.IsNullOrWhiteSpace(phoneNumber) || phoneNumber.Trim().Equals("private", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The same number in any format: symbols are ignored and a leading "+" equals "00".
        /// Texts without digits ("private", "unknown") match only themselves.
        /// </summary>
        public static bool IsSameNumber(string number1, string number2)
        {
            string a = Normalize(number1);
            string b = Normalize(number2);
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
            {
                return string.Equals((number1 ?? "").Trim(), (number2 ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
            }
            return a == b;
        }

        /// <summary>
        /// Matches on the last <paramref name="digits"/> digits; shorter numbers must be the same
        /// number.
        /// </summary>
        public static bool IsSameNumber(int digits, string number1, string number2)
        {
            string a = Normalize(number1);
            string b = Normalize(number2);
            if (a == null || b == null || a.Length < digits || b.Length < digits)
            {
                return IsSameNumber(number1, number2);
            }
            return a.Substring(a.Length - digits) == b.Substring(b.Length - digits);
        }

        private static string Normalize(string phoneNumber)
        {
            string s = RemovePhoneNumberSymbol(phoneNumber);
            if (s != null && s.StartsWith("+"))
            {
                s = "00" + s.Substring(1);
            }
            return s;
        }
    }
}
