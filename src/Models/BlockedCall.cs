/*
 * Models one blocked call for display in a list, and derives view values from its stored fields: a
 * time label scaled to how recent the block was, an opacity that dims entries whose number is the
 * private or unknown marker, and conversions to a blacklist entry or to a call record carrying
 * only the id.
 */
using Nokia.SpamFilter.DataAccess;
using System;
using System.Runtime.CompilerServices;

namespace Nokia.SpamFilter.UI.Models
{
    public class BlockedCall
    {
        public string Id
        {
            get;
            set;
        }

        public string BlockedBy
        {
            get;
            set;
        }

        public PhoneNumber MobileNumber
        {
            get;
            set;
        }

        public DateTime BlockedDateTime
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Picks the shortest label that still identifies the moment: today gives only the short
        /// time, within the week the abbreviated day name plus time, and anything older gives
        /// unpadded month/day plus time, so a block on March 5 renders as "3/5" followed by the
        /// short time.
        /// </summary>
        public string DisplayBlockedDateTimeString
        {
            get
            {
                if (DateTimeExtensions.WithinToday(this.BlockedDateTime))
                {
                    return this.BlockedDateTime.ToShortTimeString();
                }
                if (DateTimeExtensions.WithinWeek(this.BlockedDateTime))
                {
                    return string.Concat(this.BlockedDateTime.ToString("ddd"), " ", this.BlockedDateTime.ToShortTimeString());
                }
                return string.Concat(string.Format("{0}/{1}", this.BlockedDateTime.Month, this.BlockedDateTime.Day), " ", this.BlockedDateTime.ToShortTimeString());
            }
        }

        public string Margin
        {
            get
            {
                if (this.DisplayName.Contains("Ť"))
                {
                    return "0,0,10,20";
                }
                return "0,0,10,20";
            }
        }

        /// <summary>
        /// Half opacity follows IsEnabled, so the private and unknown markers appear greyed out.
        /// </summary>
        public double Opacity
        {
            get
            {
                if (this.IsEnabled)
                {
                    return 1;
                }
                return 0.5;
            }
        }

        /// <summary>
        /// Compares the number against the private and unknown markers ignoring case; MobileNumber
        /// and its Number must be non-null or this throws.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if ((this.MobileNumber.Number.Equals(SpamFilterConstants.PrivateNumber, StringComparison.OrdinalIgnoreCase) ? true : this.MobileNumber.Number.Equals(SpamFilterConstants.UnknownNumber, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
                return true;
            }
        }

        public BlockedCall()
        {
        }

        /// <summary>
        /// The empty-number placeholder is turned back into an empty string, so the blacklist entry
        /// never stores the placeholder text itself.
        /// </summary>
        public BlacklistItem ConvertToBlacklistItem()
        {
            return new BlacklistItem()
            {
                PhoneNumber = (string.Equals(this.MobileNumber.Number, SpamFilterConstants.EmptyPhoneNumber) ? string.Empty : this.MobileNumber.Number)
            };
        }

        /// <summary>
        /// Only the id is carried over; the other call fields keep their defaults.
        /// </summary>
        public Call ConvertToCall()
        {
            return new Call()
            {
                Id = this.Id
            };
        }
    }
}
