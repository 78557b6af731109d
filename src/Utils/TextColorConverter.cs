/*
 * Maps an integer binding value to a theme color: zero gives the subtle color and any other
 * number, including negatives, the accent color, both read from the application's resources.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace Nokia.SpamFilter.UI.Utils
{
     public class TextColorConverter : IValueConverter
    {

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The value must be a boxed int; null or another type makes this cast throw.
            switch ((int)value)
            {
                case 0:
                    return (System.Windows.Media.Color)App.Current.Resources["PhoneSubtleColor"];
                default:
                    return (System.Windows.Media.Color)App.Current.Resources["PhoneAccentColor"];
            }

        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
   }
}
