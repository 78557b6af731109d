namespace Nokia.SpamFilter.DataAccess
{
    /// <summary>
    /// A number on the block list.
    /// </summary>
    public class BlacklistItem
    {
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// A trusted number (whitelist).
    /// </summary>
    public class WhitelistItem
    {
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// A number on the allowed list.
    /// </summary>
    public class AllowListItem
    {
        public string PhoneNumber { get; set; }
    }
}
