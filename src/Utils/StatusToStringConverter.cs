using System;
using System.Windows.Data;
using System.Globalization;

namespace Nokia.SpamFilter.UI.Utils
{
    /// <summary>
    /// Maps a message's BlockedBy value to the status text: values starting with "bl" were
    /// blocked by the block list, anything else by the keyword (third-party) filter.
    /// </summary>
    public class StatusToStringConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            string blockedBy = value as string;
            if (blockedBy != null && blockedBy.StartsWith("bl", StringComparison.OrdinalIgnoreCase))
            {
                return Nokia.SpamFilter.UI.Resources.Resources.BlockedThreadsPage_Text_BlockedByblacklistOutgoing;
            }
            return Nokia.SpamFilter.UI.Resources.Resources.BlockedThreadsPage_Text_BlockedBy3rdOutgoing;
        }

        /// <summary>
        /// One-way binding only.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
