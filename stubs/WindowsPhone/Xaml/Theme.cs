// Stand-in for the phone's theme resources (dark theme, blue accent) that XAML and code look up by key.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PhoneStandIn
{
    public static class Theme
    {
        /// <summary>
        /// Built once from the fixed values below, so it never follows the user's theme and accent
        /// settings as the phone's own theme resources do.
        /// </summary>
        public static readonly ResourceDictionary Resources = Build();

        private static ResourceDictionary Build()
        {
            var r = new ResourceDictionary();
            AddColor(r, "PhoneBackground", Color.FromArgb(0xFF, 0x00, 0x00, 0x00));
            AddColor(r, "PhoneForeground", Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
            AddColor(r, "PhoneAccent", Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2));
            AddColor(r, "PhoneSubtle", Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF));
            AddColor(r, "PhoneChrome", Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F));
            AddColor(r, "PhoneContrastBackground", Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
            AddColor(r, "PhoneDisabled", Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF));
            r.Add("PhoneTransparentBrush", new SolidColorBrush(Colors.Transparent));
            r.Add("PhoneFontFamilyNormal", new FontFamily("Segoe WP"));
            r.Add("PhoneFontFamilyLight", new FontFamily("Segoe WP Light"));
            r.Add("PhoneFontFamilySemiLight", new FontFamily("Segoe WP SemiLight"));
            r.Add("PhoneFontFamilySemiBold", new FontFamily("Segoe WP Semibold"));
            r.Add("PhoneFontSizeSmall", 18.667);
            r.Add("PhoneFontSizeNormal", 20.0);
            r.Add("PhoneFontSizeMedium", 22.667);
            r.Add("PhoneFontSizeMediumLarge", 25.333);
            r.Add("PhoneFontSizeLarge", 32.0);
            r.Add("PhoneFontSizeExtraLarge", 42.667);
            r.Add("PhoneFontSizeExtraExtraLarge", 72.0);
            r.Add("PhoneFontSizeHuge", 186.667);
            r.Add("PhoneTextNormalStyle", TextStyle(r, "PhoneFontFamilyNormal", 20.0, "PhoneForegroundBrush"));
            r.Add("PhoneTextSubtleStyle", TextStyle(r, "PhoneFontFamilyNormal", 20.0, "PhoneSubtleBrush"));
            r.Add("PhoneTextSmallStyle", TextStyle(r, "PhoneFontFamilyNormal", 18.667, "PhoneSubtleBrush"));
            r.Add("PhoneTextLargeStyle", TextStyle(r, "PhoneFontFamilySemiLight", 32.0, "PhoneForegroundBrush"));
            r.Add("PhoneTextExtraLargeStyle", TextStyle(r, "PhoneFontFamilySemiLight", 42.667, "PhoneForegroundBrush"));
            r.Add("PhoneTextTitle1Style", TextStyle(r, "PhoneFontFamilySemiLight", 72.0, "PhoneForegroundBrush"));
            r.Add("PhoneTextTitle2Style", TextStyle(r, "PhoneFontFamilySemiLight", 42.667, "PhoneForegroundBrush"));
            r.Add("PhoneTextTitle3Style", TextStyle(r, "PhoneFontFamilySemiLight", 32.0, "PhoneForegroundBrush"));
            r.Add("PhoneTextAccentStyle", TextStyle(r, "PhoneFontFamilySemiBold", 20.0, "PhoneAccentBrush"));
            return r;
        }

        private static void AddColor(ResourceDictionary r, string name, Color color)
        {
            r.Add(name + "Color", color);
            r.Add(name + "Brush", new SolidColorBrush(color));
        }

        private static Style TextStyle(ResourceDictionary r, string font, double size, string brush)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null), r[font]));
            style.Setters.Add(new Setter(DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), null), size));
            style.Setters.Add(new Setter(DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null), r[brush]));
            style.Setters.Add(new Setter(DependencyProperty.Register("Margin", typeof(Thickness), typeof(TextBlock), null), new Thickness(12, 0, 12, 0)));
            return style;
        }
    }
}
