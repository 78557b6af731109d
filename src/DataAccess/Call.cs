namespace Nokia.SpamFilter.DataAccess
{
    /// <summary>
    /// A blocked call. DateTime holds UTC ticks as text; an empty PhoneNumber is a withheld one.
    /// </summary>
    public class Call
    {
        public enum PhoneNumberType
        {
            Normal,
            Private,
            Unknown
        }

        public string Id { get; set; }

        public string PhoneNumber { get; set; }

        public string DateTime { get; set; }

        public string BlockedBy { get; set; }

        public PhoneNumberType Type { get; set; }
    }
}
