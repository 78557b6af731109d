/*
 * Wraps one blocked message for list display. It formats BlockedDateTime into short labels and
 * dims entries whose number matches the private or unknown constants. It colours text by read
 * state using application resources, and it converts itself into a whitelist item or into a
 * Message that carries only its Id. Every getter is computed again on each read from the current
 * property values.
 */
using System.Diagnostics.CodeAnalysis;
using Nokia.SpamFilter.DataAccess;
using System;
using System.Windows;
using System.Windows.Media;

namespace Nokia.SpamFilter.UI.Models
{
    public class BlockedMessage
    {
        public string Id { get; set; }

        public string BlockedBy { get; set; }

        public PhoneNumber MobileNumber { get; set; }

        public DateTime BlockedDateTime { get; set; }

        public string Text { get; set; }
        public string DisplayName { get; set; }
        
        /// <summary>
        /// Shows the time of day for today and the abbreviated weekday name, such as "Mon", within
        /// the week. Otherwise it shows an unpadded month/day, so March 5 gives "3/5".
        /// </summary>
        public string DisplayDateTimeString
        {
            get
            {
                if (BlockedDateTime.WithinToday())
                    return BlockedDateTime.ToShortTimeString();
                if (BlockedDateTime.WithinWeek())
                    return BlockedDateTime.ToString("ddd");
                return string.Format("{0}/{1}", BlockedDateTime.Month,
                    BlockedDateTime.Day);
            }
        }

        /// <summary>
        /// Uses the same tiers as DisplayDateTimeString, but outside today the short time is
        /// appended, for example "3/5" followed by a space and the time.
        /// </summary>
        public string DisplayBlockedDateTimeString
        {
            get
            {
                if (BlockedDateTime.WithinToday())
                    return BlockedDateTime.ToShortTimeString();
                if (BlockedDateTime.WithinWeek())
                    return BlockedDateTime.ToString("ddd") + " " + BlockedDateTime.ToShortTimeString();
                return string.Format("{0}/{1}", BlockedDateTime.Month,
                    BlockedDateTime.Day) + " " + BlockedDateTime.ToShortTimeString(); ;
            }
        }

        public string Margin
        {
            get
            {
                if (DisplayName.Contains("Ť"))
                {
                    return "0,0,0,20";
                }
                return "0,0,0,20";
            }
        }

        /// <summary>
        /// MobileNumber and its Number must be non-null. The comparison ignores case, so any casing
        /// of the private or unknown constant disables the entry.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (MobileNumber.Number.Equals(SpamFilterConstants.PrivateNumber, StringComparison.InvariantCultureIgnoreCase) ||
                    MobileNumber.Number.Equals(SpamFilterConstants.UnknownNumber, StringComparison.InvariantCultureIgnoreCase))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Entries that IsEnabled rejects are drawn at half opacity.
        /// </summary>
        public double Opacity
        {
            get
            {
                if (IsEnabled)
                {
                    return 1;
                }
                else
                {
                    return 0.5;
                }
            }
        }

        public bool HasBeenRead {get;set;}

        public Color TextColor
        {
            get
            {
                if (HasBeenRead)
                {
                    return (Color)Application.Current.Resources["PhoneSubtleColor"];
                }
                return (Color)Application.Current.Resources["PhoneAccentColor"];
            }
        }

        /// <summary>
        /// The EmptyPhoneNumber constant is stored as string.Empty, and any other number is copied
        /// as is.
        /// </summary>
        public WhitelistItem ConvertToWhitelistItem()
        {
            return new WhitelistItem()
            {
                PhoneNumber = string.Equals(this.MobileNumber.Number, SpamFilterConstants.EmptyPhoneNumber) ? string.Empty : this.MobileNumber.Number
            };
        }

        public Message ConvertToRawMessage()
        {
            return new Message()
            {
                Id = this.Id
            };
        }
    }
}
