namespace Nokia.SpamFilter.UI
{
    /// <summary>
    /// Interface version reported by the phone-side filtering service; 0.0 means it has not
    /// started yet.
    /// </summary>
    public class RpcInterfaceVersion
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        /// <summary>
        /// True when this version is the given one or newer.
        /// </summary>
        public bool IsAtLeast(int major, int minor)
        {
            return Major > major || (Major == major && Minor >= minor);
        }
    }
}
