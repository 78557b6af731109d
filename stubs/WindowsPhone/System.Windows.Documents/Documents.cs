// Stand-in for System.Windows.Documents: the text elements of TextBlock and RichTextBox (runs,
// hyperlinks, paragraphs) and their collections.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    /// <summary>
    /// Unlike the real TextElement, this stub has no FontWeight, FontStyle or FontStretch
    /// properties, so only colour, size and family can be set on runs and paragraphs.
    /// </summary>
    public abstract class TextElement : DependencyObject
    {
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public string Name { get; set; }

        /// <summary>The text it shows (its runs joined).</summary>
        internal abstract string PlainText { get; }
    }

    public abstract class Inline : TextElement { }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public string Text { get; set; } = string.Empty;
        internal override string PlainText { get { return Text ?? string.Empty; } }
    }

    [ContentProperty("Inlines")]
    public class Span : Inline
    {
        private readonly InlineCollection _inlines = new InlineCollection();
        public InlineCollection Inlines { get { return _inlines; } }
        internal override string PlainText { get { return _inlines.PlainText; } }
    }

    /// <summary>A link in rich text; a tap raises Click and navigates NavigateUri.</summary>
    public sealed class Hyperlink : Span, PhoneStandIn.IClickable
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
        public event RoutedEventHandler Click;

        public void PerformClick()
        {
            var h = Click;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            if (NavigateUri != null)
            {
                var frame = Application.Current == null ? null : Application.Current.RootVisual as Controls.Frame;
                if (frame != null) frame.Navigate(NavigateUri);
            }
        }
    }

    public sealed class InlineCollection : Collection<Inline>
    {
        internal string PlainText { get { return string.Concat(this.Select(i => i.PlainText)); } }
    }

    public abstract class Block : TextElement { }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        private readonly InlineCollection _inlines = new InlineCollection();
        public InlineCollection Inlines { get { return _inlines; } }
        internal override string PlainText { get { return _inlines.PlainText; } }
    }

    public sealed class BlockCollection : Collection<Block>
    {
        internal string PlainText { get { return string.Join("\n", this.Select(b => b.PlainText)); } }
    }
}
