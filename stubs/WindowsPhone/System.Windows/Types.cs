// Stand-in for the plain value types, enums and event types of System.Windows that the app and its XAML use.
using System.Globalization;

namespace System.Windows
{
    public enum Visibility { Visible = 0, Collapsed = 1 }
    public enum FlowDirection { LeftToRight = 0, RightToLeft = 1 }
    public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Stretch = 3 }
    public enum VerticalAlignment { Top = 0, Center = 1, Bottom = 2, Stretch = 3 }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }
    public enum TextTrimming { None = 0, WordEllipsis = 2 }
    public enum GridUnitType { Auto = 0, Pixel = 1, Star = 2 }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
        }
    }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        /// <summary>
        /// This constructor accepts negative sizes. On the phone, Size throws ArgumentException for
        /// a negative width or height.
        /// </summary>
        public Size(double width, double height) : this() { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty { get { return new Size(double.NegativeInfinity, double.NegativeInfinity); } }
        public bool IsEmpty { get { return Width < 0; } }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Width, Height); }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this()
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            X = x; Y = y; Width = width; Height = height;
        }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// A rectangle with zero width or height counts as empty here. On the phone, IsEmpty is
        /// true only for Rect.Empty, so a zero-sized rectangle is not empty.
        /// FindElementsInHostCoordinates therefore returns nothing for such a rectangle.
        /// </summary>
        public bool IsEmpty { get { return !(Width > 0) || !(Height > 0); } }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        /// <summary>
        /// No check is made on the value. On the phone, GridLength throws for a negative, NaN or
        /// infinite value.
        /// </summary>
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }
        public bool IsAbsolute { get { return GridUnitType == GridUnitType.Pixel; } }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>The app's package; only its dispatcher is used.</summary>
    public sealed class Deployment : DependencyObject
    {
        private static readonly Deployment _current = new Deployment();
        public static Deployment Current { get { return _current; } }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public sealed class XmlLanguage
    {
        private XmlLanguage(string tag) { IetfLanguageTag = tag; }
        public string IetfLanguageTag { get; private set; }
        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            if (ietfLanguageTag == null) throw new ArgumentNullException("ietfLanguageTag");
            return new XmlLanguage(ietfLanguageTag);
        }
        public override string ToString() { return IetfLanguageTag; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        private readonly Settings _settings = new Settings();
        public Settings Settings { get { return _settings; } }
    }

    public sealed class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
        public bool EnableRedrawRegions { get; set; }
        public bool EnableCacheVisualization { get; set; }
    }
}
