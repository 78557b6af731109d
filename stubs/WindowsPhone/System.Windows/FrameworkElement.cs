// Stand-in for System.Windows.FrameworkElement: the logical tree (Parent, children, name scopes, FindName),
// DataContext inheritance and bindings, Loaded, styles and resources. Properties are plain CLR properties.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace System.Windows
{
    public abstract class FrameworkElement : UIElement
    {
        private object _dataContext;
        private bool _hasDataContext;
        private ResourceDictionary _resources;
        private Style _style;
        private List<BindingExpression> _bindings;

        /// <summary>Names registered by the XAML loaded onto this element (a page, user control or template copy).</summary>
        internal Dictionary<string, object> NameScope;

        internal bool IsLoaded;

        public DependencyObject Parent { get { return LogicalParent; } }

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        /// <summary>
        /// ActualWidth and ActualHeight come from GetRenderSize rather than from layout. An element
        /// whose Width or Height is NaN reports 0 for that side, even when its content would give
        /// it a size on the phone.
        /// </summary>
        public double ActualWidth { get { return RenderSize.Width; } }
        public double ActualHeight { get { return RenderSize.Height; } }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public FlowDirection FlowDirection { get; set; }
        public XmlLanguage Language { get; set; } = XmlLanguage.GetLanguage("en-US");

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;

        internal override Size GetRenderSize()
        {
            return new Size(double.IsNaN(Width) ? 0 : Width, double.IsNaN(Height) ? 0 : Height);
        }

        internal override void OnUpdateLayout()
        {
            var h = LayoutUpdated;
            if (h != null) h(this, EventArgs.Empty);
        }

        /// <summary>Inherited from the parent unless set here.</summary>
        public object DataContext
        {
            get
            {
                if (_hasDataContext) return _dataContext;
                var parent = Parent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }
            set
            {
                if (_hasDataContext && ReferenceEquals(_dataContext, value)) return;
                _dataContext = value;
                _hasDataContext = true;
                RefreshInheritedBindings();
            }
        }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        internal bool HasResources { get { return _resources != null; } }

        public Style Style
        {
            get { return _style; }
            set
            {
                // Replacing the style leaves the old style's values in place, and the new setters
                // overwrite values already set on the element. On the phone, the old style's
                // values go away and local values win over style setters.
                _style = value;
                if (value != null) value.ApplyTo(this);
            }
        }

        public object FindName(string name)
        {
            for (var e = this; e != null; e = e.Parent as FrameworkElement)
            {
                if (e.NameScope == null) continue;
                object found;
                if (e.NameScope.TryGetValue(name, out found)) return found;
                break;
            }
            // Unlike the phone, whose FindName looks only in the nearest name scope and gives null
            // when the name is absent there, this falls back to searching the child elements by
            // their Name.
            return FindInSubtree(this, name);
        }

        private static object FindInSubtree(UIElement e, string name)
        {
            foreach (var child in e.VisualChildren())
            {
                var fe = child as FrameworkElement;
                if (fe != null && fe.Name == name) return fe;
                var found = FindInSubtree(child, name);
                if (found != null) return found;
            }
            return null;
        }

        // ---- the tree ----

        /// <summary>Makes this element the parent of a child element (content, panel child, item container, ...).</summary>
        protected internal void AddLogicalChild(object child)
        {
            var c = child as UIElement;
            if (c == null) return;
            if (c.LogicalParent != null && c.LogicalParent != this)
                throw new InvalidOperationException("Element is already the child of another element.");
            c.LogicalParent = this;
            var fe = c as FrameworkElement;
            if (fe == null) return;
            fe.RefreshInheritedBindings();
            // Loaded is raised at once, inside the call that adds the child. On the phone it is
            // raised later, once the element has joined the live tree and layout has begun.
            if (IsLoaded) fe.RaiseLoaded();
        }

        /// <summary>Replaces the single child kept in field: the old one leaves the tree, the new one joins it.</summary>
        protected internal void SetLogicalChild(ref UIElement field, UIElement value)
        {
            if (ReferenceEquals(field, value)) return;
            RemoveLogicalChild(field);
            field = value;
            AddLogicalChild(value);
        }

        protected internal void RemoveLogicalChild(object child)
        {
            var c = child as UIElement;
            if (c == null || c.LogicalParent != this) return;
            c.LogicalParent = null;
            var fe = c as FrameworkElement;
            if (fe == null) return;
            fe.RaiseUnloaded();
            fe.RefreshInheritedBindings();
        }

        /// <summary>Raises Loaded on this element and its subtree (each element once until it is unloaded).</summary>
        internal void RaiseLoaded()
        {
            if (IsLoaded) return;
            IsLoaded = true;
            var h = Loaded;
            if (h != null) Application.Guard(() => h(this, new RoutedEventArgs { OriginalSource = this }));
            foreach (var child in VisualChildren().OfType<FrameworkElement>().ToList()) child.RaiseLoaded();
        }

        internal void RaiseUnloaded()
        {
            if (!IsLoaded) return;
            IsLoaded = false;
            foreach (var child in VisualChildren().OfType<FrameworkElement>().ToList()) child.RaiseUnloaded();
            var h = Unloaded;
            if (h != null) Application.Guard(() => h(this, new RoutedEventArgs { OriginalSource = this }));
        }

        // ---- bindings ----

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            return SetBinding(dp.Name, binding);
        }

        internal BindingExpression SetBinding(string propertyName, Binding binding)
        {
            var property = PhoneStandIn.Reflect.Property(GetType(), propertyName);
            if (property == null)
                throw new ArgumentException("'" + GetType().Name + "' has no property '" + propertyName + "' to bind.");
            if (_bindings == null) _bindings = new List<BindingExpression>();
            _bindings.RemoveAll(b => b.TargetProperty.Name == propertyName);
            var expression = new BindingExpression(this, property, binding);
            _bindings.Add(expression);
            expression.Refresh();
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return _bindings == null ? null : _bindings.FirstOrDefault(b => b.TargetProperty.Name == dp.Name);
        }

        /// <summary>
        /// Controls call this when a property the user can change (Text, IsChecked, SelectedIndex, Value, ...)
        /// changed, so two-way bindings on it push the value back to their source.
        /// </summary>
        protected void OnPropertyChangedForBinding(string propertyName)
        {
            if (_bindings == null) return;
            foreach (var b in _bindings.ToList())
                if (b.TargetProperty.Name == propertyName) b.OnTargetChanged();
        }

        /// <summary>Re-evaluates the bindings of this subtree that read the inherited DataContext.</summary>
        internal void RefreshInheritedBindings()
        {
            if (_bindings != null)
                foreach (var b in _bindings.ToList())
                    if (b.UsesDataContext) b.Refresh();
            foreach (var child in VisualChildren().OfType<FrameworkElement>().ToList()) child.RefreshInheritedBindings();
        }
    }
}
