// Stand-in for System.Windows.ResourceDictionary, Style, Setter and the XAML templates (DataTemplate and
// the FrameworkTemplate base ControlTemplate derives from). A template keeps its XAML and builds a fresh copy per use.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows
{
    public class ResourceDictionary : DependencyObject, IDictionary
    {
        private readonly Dictionary<object, object> _entries = new Dictionary<object, object>();
        private readonly Collection<ResourceDictionary> _merged = new Collection<ResourceDictionary>();

        public Collection<ResourceDictionary> MergedDictionaries { get { return _merged; } }

        /// <summary>An own or merged entry, else the phone theme's resource of that key (as the phone's lookup reaches the theme), else null.</summary>
        public object this[object key]
        {
            get
            {
                object value;
                if (TryGetLocal(key, out value)) return value;
                if (this != PhoneStandIn.Theme.Resources && PhoneStandIn.Theme.Resources.TryGetLocal(key, out value)) return value;
                return null;
            }
            set { _entries[key] = value; }
        }

        internal bool TryGetLocal(object key, out object value)
        {
            if (_entries.TryGetValue(key, out value)) return true;
            foreach (var merged in _merged)
                if (merged.TryGetLocal(key, out value)) return true;
            return false;
        }

        public void Add(object key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (_entries.ContainsKey(key)) throw new ArgumentException("The resource key '" + key + "' is already in the dictionary.");
            _entries.Add(key, value);
        }

        public bool Contains(object key) { object v; return TryGetLocal(key, out v); }
        public void Remove(object key) { _entries.Remove(key); }
        public void Clear() { _entries.Clear(); }
        public int Count { get { return _entries.Count; } }
        public ICollection Keys { get { return _entries.Keys; } }
        public ICollection Values { get { return _entries.Values; } }
        public bool IsFixedSize { get { return false; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return _entries; } }
        public void CopyTo(Array array, int index) { ((ICollection)_entries).CopyTo(array, index); }
        public IDictionaryEnumerator GetEnumerator() { return _entries.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _entries.GetEnumerator(); }
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        private readonly Collection<SetterBase> _setters = new Collection<SetterBase>();

        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public Collection<SetterBase> Setters { get { return _setters; } }

        /// <summary>Sets each setter's value (converted to the property's type) on the element.</summary>
        internal void ApplyTo(DependencyObject element)
        {
            if (BasedOn != null) BasedOn.ApplyTo(element);
            foreach (var setter in _setters.OfType<Setter>())
            {
                if (setter.Property == null) continue;
                var clr = element.ClrProperty(setter.Property);
                var type = clr != null ? clr.PropertyType : setter.Property.PropertyType;
                object value = setter.Value is string ? PhoneStandIn.ValueConverter.FromString((string)setter.Value, type) : setter.Value;
                // Setter values are set as local values here, so a style overwrites values the
                // element already had. On the phone, a local value takes precedence over a style
                // setter.
                element.SetValue(setter.Property, value);
            }
        }
    }

    public abstract class SetterBase : DependencyObject { }

    [ContentProperty("Value")]
    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    /// <summary>A template: its XAML content, built anew (with its own name scope) by each LoadContent.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal PhoneStandIn.XamlTemplateContent Content;

        internal DependencyObject Build()
        {
            return Content == null ? null : Content.Build();
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public object DataType { get; set; }

        public DependencyObject LoadContent() { return Build(); }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(IO.Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public IO.Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}
