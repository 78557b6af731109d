namespace Nokia.SpamFilter.DataAccess
{
    /// <summary>
    /// A blocked SMS. DateTime holds UTC ticks as text, HasBeenRead is "true" or "false"; an empty
    /// PhoneNumber is a withheld one.
    /// </summary>
    public class Message
    {
        public string Id { get; set; }

        public string PhoneNumber { get; set; }

        public string DateTime { get; set; }

        public string Content { get; set; }

        public string HasBeenRead { get; set; }

        public string BlockedBy { get; set; }

        public Call.PhoneNumberType Type { get; set; }
    }
}
