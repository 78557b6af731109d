// Stand-in glue for the XAML loader and bindings: member lookup by name and the phone's string/value conversions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PhoneStandIn
{
    internal static class Reflect
    {
        private static readonly ConcurrentDictionary<KeyValuePair<Type, string>, PropertyInfo> _properties =
            new ConcurrentDictionary<KeyValuePair<Type, string>, PropertyInfo>();

        /// <summary>The public instance property of that name, the most derived one when a base one is hidden.</summary>
        public static PropertyInfo Property(Type type, string name)
        {
            return _properties.GetOrAdd(new KeyValuePair<Type, string>(type, name), k =>
            {
                for (var t = k.Key; t != null; t = t.BaseType)
                {
                    var p = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == k.Value && x.GetIndexParameters().Length == 0);
                    if (p != null) return p;
                }
                foreach (var i in k.Key.GetInterfaces())
                {
                    var p = i.GetProperty(k.Value);
                    if (p != null) return p;
                }
                return null;
            });
        }

        public static EventInfo Event(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var e = t.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (e != null) return e;
            }
            return null;
        }

        /// <summary>Instance methods of that name at any access level, most derived first.</summary>
        public static IEnumerable<MethodInfo> Methods(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (m.Name == name) yield return m;
        }

        public static string ContentProperty(Type type)
        {
            var a = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
            return a == null ? null : a.Name;
        }
    }

    internal static class ValueConverter
    {
        /// <summary>A value made fit for a property of the given type (bindings, setters, SetValue).</summary>
        public static object Convert(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) return Convert(value, underlying);
            var s = value as string;
            if (s != null) return FromString(s, type);
            if (type == typeof(string)) return value.ToString();
            if (type.IsEnum) return Enum.ToObject(type, value);
            if (value is Color && type.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush((Color)value);
            if (value is IConvertible && type.IsPrimitive) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            throw new ArgumentException("Cannot convert a " + value.GetType().Name + " to " + type.Name + ".");
        }

        public static object FromString(string s, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return s;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) return FromString(s, underlying);
            s = s.Trim();
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(double))
                return string.Equals(s, "Auto", StringComparison.OrdinalIgnoreCase) ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture);
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                if (n.Length == 1) return new Thickness(n[0]);
                if (n.Length == 2) return new Thickness(n[0], n[1], n[0], n[1]);
                if (n.Length == 4) return new Thickness(n[0], n[1], n[2], n[3]);
                throw new FormatException("'" + s + "' is not a Thickness.");
            }
            if (type == typeof(GridLength))
            {
                if (string.Equals(s, "Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
                if (s.EndsWith("*"))
                    return new GridLength(s.Length == 1 ? 1 : double.Parse(s.Substring(0, s.Length - 1), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Size)) { var n = Numbers(s); return new Size(n[0], n[1]); }
            if (type == typeof(Point)) { var n = Numbers(s); return new Point(n[0], n[1]); }
            if (type == typeof(Rect)) { var n = Numbers(s); return new Rect(n[0], n[1], n[2], n[3]); }
            if (type == typeof(Color)) return ParseColor(s);
            if (type.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(ParseColor(s));
            if (type == typeof(FontFamily)) return new FontFamily(s);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type.IsAssignableFrom(typeof(BitmapImage))) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(XmlLanguage)) return XmlLanguage.GetLanguage(s);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            var named = type.GetProperty(s, BindingFlags.Public | BindingFlags.Static);
            if (named != null && named.PropertyType == type) return named.GetValue(null, null);
            var plural = type.Assembly.GetType(type.FullName + "s");
            named = plural == null ? null : plural.GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named != null && named.PropertyType == type) return named.GetValue(null, null);
            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { s });
            throw new FormatException("Cannot convert '" + s + "' to " + type.Name + ".");
        }

        private static double[] Numbers(string s)
        {
            return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>"#AARRGGBB", "#RRGGBB", "#ARGB", "#RGB" or a named colour.</summary>
        public static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
            {
                string h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
                if (h.Length == 6) h = "FF" + h;
                if (h.Length != 8) throw new FormatException("'" + s + "' is not a colour.");
                uint v = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            // System.Drawing's table also knows the Windows system colour names, such as Control,
            // and gives their values from the host's settings, whereas XAML colour names cover
            // only the fixed named colours.
            var known = System.Drawing.Color.FromName(s);
            if (!known.IsKnownColor) throw new FormatException("'" + s + "' is not a colour.");
            return Color.FromArgb(known.A, known.R, known.G, known.B);
        }
    }
}
