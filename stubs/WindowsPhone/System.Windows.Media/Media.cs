// Stand-in for System.Windows.Media (colours, brushes, fonts, images, storyboards, VisualTreeHelper). Nothing is drawn.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public bool Equals(Color other) { return A == other.A && R == other.R && G == other.G && B == other.B; }
        public override bool Equals(object obj) { return obj is Color && Equals((Color)obj); }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }

        /// <summary>"#AARRGGBB" in upper case, as the phone writes it.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1.0;
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() { return Color.ToString(); }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
        public override string ToString() { return Source; }
    }

    public abstract class ImageSource : DependencyObject { }

    /// <summary>Walks the element tree (the logical children stand for the visual ones).</summary>
    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null ? 0 : e.VisualChildren().Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            var e = reference as UIElement;
            if (e == null) throw new ArgumentOutOfRangeException("childIndex");
            return e.VisualChildren().ElementAt(childIndex);
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var e = reference as UIElement;
            return e == null ? null : e.LogicalParent;
        }

        /// <summary>
        /// With no layout every shown element counts as inside a real area: the visible descendants of the subtree
        /// (innermost first, as hit-testing returns them); an empty or unsized area holds nothing.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree)
        {
            if (subtree == null || intersectingRect.IsEmpty || subtree.Visibility != Visibility.Visible) return new UIElement[0];
            var found = new List<UIElement>();
            Collect(subtree, found);
            found.Reverse();
            return found;
        }

        private static void Collect(UIElement e, List<UIElement> found)
        {
            found.Add(e);
            // Only Visibility is checked here; Silverlight's hit testing also leaves out elements
            // whose IsHitTestVisible is false.
            foreach (var child in e.VisualChildren())
                if (child.Visibility == Visibility.Visible) Collect(child, found);
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage() { }
        /// <summary>
        /// Only the URI is kept and nothing is loaded, unlike Silverlight, which fetches the image
        /// and raises ImageOpened or ImageFailed.
        /// </summary>
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public override string ToString() { return UriSource == null ? "" : UriSource.OriginalString; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public event EventHandler Completed;
        internal void RaiseCompleted() { var h = Completed; if (h != null) h(this, EventArgs.Empty); }
    }

    /// <summary>Animations do not run here: Begin completes at once.</summary>
    [Markup.ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        private readonly List<Timeline> _children = new List<Timeline>();
        public List<Timeline> Children { get { return _children; } }
        /// <summary>
        /// Completed is raised synchronously inside Begin, before it returns, whereas Silverlight
        /// raises it later on the UI thread; handlers therefore run before any code that follows
        /// Begin.
        /// </summary>
        public void Begin() { RaiseCompleted(); }
        /// <summary>
        /// Does nothing here; Silverlight's Stop halts the storyboard and returns animated
        /// properties to their base values.
        /// </summary>
        public void Stop() { }
    }
}
