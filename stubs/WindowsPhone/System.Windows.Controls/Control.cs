// Stand-in for System.Windows.Controls.Control, ContentControl, ContentPresenter, UserControl and ControlTemplate:
// properties as plain values, a template or content realised as the control's child.
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public abstract class Control : FrameworkElement
    {
        private static Control _focused;
        private ControlTemplate _template;
        internal UIElement TemplateRoot;

        public bool IsEnabled { get; set; } = true;
        public bool IsTabStop { get; set; } = true;
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; } = 20.0;
        public FontFamily FontFamily { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }

        /// <summary>The template's content is built at once as the control's only child.</summary>
        public ControlTemplate Template
        {
            get { return _template; }
            set
            {
                if (TemplateRoot != null) RemoveLogicalChild(TemplateRoot);
                _template = value;
                TemplateRoot = value == null ? null : value.Build() as UIElement;
                if (TemplateRoot != null) AddLogicalChild(TemplateRoot);
            }
        }

        /// <summary>Moves the focus here: the previously focused control gets LostFocus, this one GotFocus.</summary>
        public bool Focus()
        {
            // Silverlight's Focus also fails when IsTabStop is false. This check ignores
            // IsTabStop.
            if (!IsEnabled || Visibility != Visibility.Visible) return false;
            if (_focused == this) return true;
            var previous = _focused;
            _focused = this;
            if (previous != null) previous.RaiseLostFocus();
            RaiseGotFocus();
            return true;
        }

        internal static void ResetFocus() { _focused = null; }

        protected internal override IEnumerable<UIElement> VisualChildren()
        {
            if (TemplateRoot != null) yield return TemplateRoot;
        }
    }

    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object _content;
        private DataTemplate _contentTemplate;
        private FrameworkElement _templated;

        public object Content
        {
            get { return _content; }
            set
            {
                var old = _content;
                if (ReferenceEquals(old, value)) return;
                RemoveLogicalChild(old);
                _content = value;
                AddLogicalChild(value);
                Realize();
                OnContentChanged(old, value);
            }
        }

        public DataTemplate ContentTemplate
        {
            get { return _contentTemplate; }
            set { _contentTemplate = value; Realize(); }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        private void Realize()
        {
            if (_templated != null) RemoveLogicalChild(_templated);
            _templated = null;
            // With no ContentTemplate, Silverlight's ContentControl shows non-element content as
            // its text. Here such content yields no visual child, unlike ContentPresenter's
            // TextBlock fallback.
            if (_contentTemplate == null || _content is UIElement) return;
            _templated = _contentTemplate.LoadContent() as FrameworkElement;
            if (_templated == null) return;
            _templated.DataContext = _content;
            AddLogicalChild(_templated);
        }

        protected internal override IEnumerable<UIElement> VisualChildren()
        {
            if (TemplateRoot != null) yield return TemplateRoot;
            else if (_content is UIElement) yield return (UIElement)_content;
            else if (_templated != null) yield return _templated;
        }
    }

    /// <summary>Shows Content through ContentTemplate; its DataContext is the content (an item container of a list).</summary>
    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        private object _content;
        private DataTemplate _contentTemplate;
        private UIElement _child;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                if (!(value is UIElement)) DataContext = value;
                Realize();
            }
        }

        public DataTemplate ContentTemplate
        {
            get { return _contentTemplate; }
            set { _contentTemplate = value; Realize(); }
        }

        private void Realize()
        {
            if (_child != null) RemoveLogicalChild(_child);
            _child = _content as UIElement;
            if (_child == null && _contentTemplate != null) _child = _contentTemplate.LoadContent() as UIElement;
            else if (_child == null && _content != null) _child = new TextBlock { Text = _content.ToString() };
            if (_child != null) AddLogicalChild(_child);
        }

        protected internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_child != null) yield return _child;
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set { SetLogicalChild(ref _content, value); }
        }

        protected internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_content != null) yield return _content;
        }
    }
}
