/*
 * Carries one number with its location and list flags, and converts it into a blacklist, allowlist
 * or whitelist item. Each conversion stores the SpamFilterConstants.EmptyPhoneNumber value as
 * string.Empty and copies any other number unchanged, using an ordinal comparison.
 */
using Nokia.SpamFilter.DataAccess;
using System;
namespace Nokia.SpamFilter.UI.Models
{
	public class PhoneNumber
    {
        public string Number { get; set; }

        public string Location { get; set; }

        public bool NotInWhitelist { get; set; }

        public bool InBlacklist { get; set; }

        public BlacklistItem ConvertToBlacklistItem()
        {
            return new BlacklistItem()
            {
                PhoneNumber = string.Equals(this.Number, SpamFilterConstants.EmptyPhoneNumber) ? string.Empty : this.Number
            };
        }

        public AllowListItem ConvertToAllowlistItem()
        {
            return new AllowListItem()
            {
                PhoneNumber = string.Equals(this.Number, SpamFilterConstants.EmptyPhoneNumber) ? string.Empty : this.Number
            };
        }

        public WhitelistItem ConvertToWhitelistItem()
        {
            return new WhitelistItem()
            {
                PhoneNumber = string.Equals(this.Number, SpamFilterConstants.EmptyPhoneNumber) ? string.Empty : this.Number
            };
        }
    }
}
