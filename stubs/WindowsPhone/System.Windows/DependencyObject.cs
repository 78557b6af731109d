// Stand-in for System.Windows.DependencyObject/DependencyProperty: a dependency property is a name, owner and
// type; SetValue/GetValue go to the CLR property of that name, or to a per-object store for attached ones.
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property; OldValue = oldValue; NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue; PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        internal DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name; PropertyType = propertyType; OwnerType = ownerType; Metadata = metadata; IsAttached = attached;
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.DefaultValue != null) return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true);
        }

        public PropertyMetadata GetMetadata(Type forType) { return Metadata; }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public abstract class DependencyObject
    {
        private Dictionary<DependencyProperty, object> _store;

        /// <summary>The one UI-thread dispatcher of the app.</summary>
        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        /// <summary>
        /// This is always true, so no caller is ever sent to the dispatcher. On the phone,
        /// CheckAccess is false on any thread other than the UI thread.
        /// </summary>
        public bool CheckAccess() { return true; }

        public object GetValue(DependencyProperty dp)
        {
            var clr = ClrProperty(dp);
            if (clr != null) return clr.GetValue(this, null);
            object value;
            if (_store != null && _store.TryGetValue(dp, out value)) return value;
            return dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // A property backed by a CLR property of the same name is written straight through, so
            // its PropertyChangedCallback never runs. Only attached properties, which go to the
            // store, raise it. On the phone the callback runs for every changed dependency
            // property.
            var clr = ClrProperty(dp);
            if (clr != null)
            {
                clr.SetValue(this, PhoneStandIn.ValueConverter.Convert(value, clr.PropertyType), null);
                return;
            }
            object old = GetValue(dp);
            if (_store == null) _store = new Dictionary<DependencyProperty, object>();
            _store[dp] = value;
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null && !Equals(old, value))
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
        }

        public void ClearValue(DependencyProperty dp)
        {
            // Only stored (attached) values are cleared. A value held in a CLR property stays as
            // it is, whereas on the phone ClearValue returns any property to its default.
            if (_store != null) _store.Remove(dp);
        }

        internal PropertyInfo ClrProperty(DependencyProperty dp)
        {
            if (dp.IsAttached) return null;
            var p = PhoneStandIn.Reflect.Property(GetType(), dp.Name);
            return p != null && p.CanWrite && p.GetIndexParameters().Length == 0 ? p : null;
        }
    }
}
