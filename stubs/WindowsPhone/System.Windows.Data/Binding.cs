// Stand-in for System.Windows.Data bindings: a binding reads its path from Source, ElementName or the
// inherited DataContext, follows INotifyPropertyChanged, converts, and writes back when two-way.
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public enum UpdateSourceTrigger { Default = 0, PropertyChanged = 1, Explicit = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Unlike the real Binding, this stub has no StringFormat, ValidatesOnExceptions or
    /// NotifyOnValidationError, so XAML that sets them has nothing to map to.
    /// </summary>
    public class Binding
    {
        public Binding() { Mode = BindingMode.OneWay; }
        public Binding(string path) : this() { if (path != null) Path = new PropertyPath(path); }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
    }

    public class BindingExpression
    {
        private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _listeners =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        private object _leaf;            // the object holding the last path step
        private PropertyInfo _leafProperty;
        private bool _updatingTarget;

        internal BindingExpression(DependencyObject target, PropertyInfo targetProperty, Binding binding)
        {
            Target = target; TargetProperty = targetProperty; ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }
        public object DataItem { get; private set; }
        internal DependencyObject Target { get; private set; }
        internal PropertyInfo TargetProperty { get; private set; }

        internal bool UsesDataContext { get { return ParentBinding.Source == null && ParentBinding.ElementName == null; } }

        private string[] Steps
        {
            get
            {
                var p = ParentBinding.Path == null ? null : ParentBinding.Path.Path;
                // Paths are split on dots only. A real property path also accepts indexers such as
                // Items[0] and attached properties such as (Grid.Row). Here a step like Items[0]
                // is looked up as a property with that literal name, so the path does not resolve.
                return string.IsNullOrEmpty(p) || p == "." ? new string[0] : p.Split('.');
            }
        }

        private object SourceObject()
        {
            if (ParentBinding.Source != null) return ParentBinding.Source;
            var element = Target as FrameworkElement;
            if (element == null) return null;    // text elements bind to an explicit Source only
            if (ParentBinding.ElementName != null) return element.FindName(ParentBinding.ElementName);
            if (TargetProperty.Name == "DataContext")
            {
                var parent = element.Parent as FrameworkElement;
                return parent != null ? parent.DataContext : null;
            }
            return element.DataContext;
        }

        /// <summary>Reads the source value along the path and sets the target (nothing when the path does not resolve).</summary>
        internal void Refresh()
        {
            foreach (var l in _listeners) l.Key.PropertyChanged -= l.Value;
            _listeners.Clear();
            _leaf = null; _leafProperty = null;

            object value = DataItem = SourceObject();
            if (value == null) return;
            bool resolved = true;
            foreach (var step in Steps)
            {
                if (value == null) { resolved = false; break; }
                Listen(value, step);
                var p = PhoneStandIn.Reflect.Property(value.GetType(), step)
                        ?? value.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (p == null) { resolved = false; break; }
                _leaf = value; _leafProperty = p;
                value = p.GetValue(value, null);
            }
            if (!resolved)
            {
                if (ParentBinding.FallbackValue != null) SetTarget(ParentBinding.FallbackValue);
                return;
            }
            if (value == null && ParentBinding.TargetNullValue != null) value = ParentBinding.TargetNullValue;
            if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.Convert(value, TargetProperty.PropertyType, ParentBinding.ConverterParameter, Culture);
            SetTarget(value);
        }

        private void Listen(object source, string step)
        {
            var npc = source as INotifyPropertyChanged;
            if (npc == null) return;
            PropertyChangedEventHandler h = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step) Refresh();
            };
            npc.PropertyChanged += h;
            _listeners.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(npc, h));
        }

        private CultureInfo Culture { get { return ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture; } }

        private void SetTarget(object value)
        {
            if (!TargetProperty.CanWrite) return;
            _updatingTarget = true;
            try { TargetProperty.SetValue(Target, PhoneStandIn.ValueConverter.Convert(value, TargetProperty.PropertyType), null); }
            finally { _updatingTarget = false; }
        }

        /// <summary>Writes the target's current value to the source property (two-way bindings).</summary>
        public void UpdateSource()
        {
            if (_leafProperty == null || !_leafProperty.CanWrite) return;
            object value = TargetProperty.GetValue(Target, null);
            if (ParentBinding.Converter != null)
                value = ParentBinding.Converter.ConvertBack(value, _leafProperty.PropertyType, ParentBinding.ConverterParameter, Culture);
            _leafProperty.SetValue(_leaf, PhoneStandIn.ValueConverter.Convert(value, _leafProperty.PropertyType), null);
        }

        internal void OnTargetChanged()
        {
            if (_updatingTarget || ParentBinding.Mode != BindingMode.TwoWay) return;
            if (ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.Explicit) return;
            UpdateSource();
        }
    }
}
