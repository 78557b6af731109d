/*
 * Binding converter between a DateTimeOffset source and the DateTime a time picker shows. Convert
 * returns local time and ConvertBack wraps the picked value. Both use the current time when the
 * value is null or of another type.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Device.Location;
using Microsoft.Phone.UserData;
using System.Resources;
using System.Windows.Media.Animation;

namespace Nokia.SpamFilter.UI.Utils
{
    public class DateTimeOffsetToTimePickerConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, 
            object parameter, System.Globalization.CultureInfo culture)
        {
            DateTimeOffset? v = value as DateTimeOffset?;
            return (v ?? DateTime.Now).LocalDateTime;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime? v = value as DateTime?;
            return new DateTimeOffset(v ?? DateTime.Now);
        }
    }
 }
