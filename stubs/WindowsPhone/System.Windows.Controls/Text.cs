// Stand-in for System.Windows.Controls' text elements: TextBlock (text as inlines), TextBox (TextChanged on every
// change, two-way Text), RichTextBox (blocks of paragraphs).
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        private readonly InlineCollection _inlines = new InlineCollection();

        public InlineCollection Inlines { get { return _inlines; } }

        /// <summary>The inlines' text; setting it replaces the inlines with one run.</summary>
        public string Text
        {
            get { return _inlines.PlainText; }
            set
            {
                _inlines.Clear();
                if (!string.IsNullOrEmpty(value)) _inlines.Add(new Run { Text = value });
            }
        }

        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 20.0;
        public FontFamily FontFamily { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;
        public TextTrimming TextTrimming { get; set; }
        public Thickness Padding { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string _text = string.Empty;

        /// <summary>Every change raises TextChanged and updates a two-way binding.</summary>
        public string Text
        {
            get { return _text; }
            set
            {
                value = value ?? string.Empty;
                if (value == _text) return;
                _text = value;
                // In this stub a two-way binding on Text writes back on every change. With the
                // real TextBox, a two-way Text binding by default writes back only when the box
                // loses focus.
                OnPropertyChangedForBinding("Text");
                var h = TextChanged;
                if (h != null) h(this, new TextChangedEventArgs { OriginalSource = this });
            }
        }

        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;

        public event TextChangedEventHandler TextChanged;
    }

    [ContentProperty("Blocks")]
    public class RichTextBox : Control
    {
        private readonly BlockCollection _blocks = new BlockCollection();

        public BlockCollection Blocks { get { return _blocks; } }
        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; } = TextWrapping.Wrap;
    }
}
