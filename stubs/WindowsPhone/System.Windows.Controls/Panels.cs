// Stand-in for the System.Windows.Controls panels and decorators (Panel, Grid, StackPanel, Border, ScrollViewer):
// they hold children; nothing is measured or arranged.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }

    /// <summary>Children of a panel; an element may have one parent only.</summary>
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement _owner;

        internal UIElementCollection(FrameworkElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item == null) throw new ArgumentNullException("item");
            _owner.AddLogicalChild(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            var old = this[index];
            _owner.RemoveLogicalChild(old);
            _owner.AddLogicalChild(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            _owner.RemoveLogicalChild(old);
        }

        protected override void ClearItems()
        {
            var old = new List<UIElement>(this);
            base.ClearItems();
            foreach (var e in old) _owner.RemoveLogicalChild(e);
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        protected Panel() { _children = new UIElementCollection(this); }

        public UIElementCollection Children { get { return _children; } }
        public Brush Background { get; set; }

        protected internal override IEnumerable<UIElement> VisualChildren() { return _children; }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition> { }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        private readonly RowDefinitionCollection _rows = new RowDefinitionCollection();
        private readonly ColumnDefinitionCollection _columns = new ColumnDefinitionCollection();

        public RowDefinitionCollection RowDefinitions { get { return _rows; } }
        public ColumnDefinitionCollection ColumnDefinitions { get { return _columns; } }
        public bool ShowGridLines { get; set; }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    /// <summary>
    /// Unlike the real Border, this stub has no CornerRadius property, so rounded corners set in
    /// XAML have nowhere to go.
    /// </summary>
    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get { return _child; }
            set { SetLogicalChild(ref _child, value); }
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }

        protected internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_child != null) yield return _child;
        }
    }

    /// <summary>
    /// This is an empty subclass: unlike the real ScrollViewer, it has no scroll offsets, no scroll
    /// bar visibility settings and no ScrollToVerticalOffset or ScrollToHorizontalOffset methods.
    /// </summary>
    public class ScrollViewer : ContentControl { }
}
