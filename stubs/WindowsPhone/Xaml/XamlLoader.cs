// Stand-in for the phone's XAML parser (what Application.LoadComponent and templates run): builds the element
// tree from XAML onto an existing root object or a new one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

namespace PhoneStandIn
{
    public static class XamlLoader
    {
        internal const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        internal const string Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        /// <summary>Builds the XAML onto an existing root (the x:Class instance).</summary>
        public static void Load(object root, string xaml, string file)
        {
            var doc = Parse(xaml, file);
            var context = new XamlContext(root, file, new List<object>());
            var fe = root as FrameworkElement;
            if (fe != null) fe.NameScope = context.Names;
            context.Build(doc.Root, root);
        }

        /// <summary>Creates the root element's type and builds the XAML onto it.</summary>
        public static object Create(string xaml, string file)
        {
            var doc = Parse(xaml, file);
            var context = new XamlContext(null, file, new List<object>());
            var type = context.ResolveType(doc.Root.Name.Namespace, doc.Root.Name.LocalName, doc.Root);
            var root = Activator.CreateInstance(type);
            context.Root = root;
            var fe = root as FrameworkElement;
            if (fe != null) fe.NameScope = context.Names;
            context.Build(doc.Root, root);
            return root;
        }

        private static XDocument Parse(string xaml, string file)
        {
            try { return XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException ex) { throw new XamlParseException(file + ": " + ex.Message, ex); }
        }
    }

    /// <summary>A template's XAML and what was around it where it was written (root for handlers, resources in scope).</summary>
    internal sealed class XamlTemplateContent
    {
        private readonly object _root;
        private readonly string _file;
        private readonly List<object> _outer;
        private readonly XElement _element;

        public XamlTemplateContent(object root, string file, List<object> outer, XElement element)
        {
            _root = root; _file = file; _outer = outer; _element = element;
        }

        public DependencyObject Build()
        {
            if (_element == null) return null;
            var context = new XamlContext(_root, _file, _outer);
            var built = context.Build(_element, null);
            var fe = built as FrameworkElement;
            if (fe != null) fe.NameScope = context.Names;
            return built as DependencyObject;
        }
    }

    internal sealed class XamlContext
    {
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes",
            "System.Windows.Data"
        };
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public object Root;                 // handlers of event attributes are its methods
        public readonly string File;
        public readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        private readonly List<object> _outer;   // objects around a template's definition, outermost first
        private readonly List<object> _building = new List<object>();

        public XamlContext(object root, string file, List<object> outer)
        {
            Root = root; File = file; _outer = outer;
        }

        private Exception Error(XObject at, string message, Exception inner = null)
        {
            var line = at as IXmlLineInfo;
            string where = File + (line != null && line.HasLineInfo() ? " line " + line.LineNumber : "");
            return new XamlParseException(message + " [" + where + "]", inner);
        }

        private static bool IsIgnorable(XElement scope, XNamespace ns)
        {
            if (ns == XamlLoader.Mc) return true;
            for (var e = scope; e != null; e = e.Parent)
            {
                var ignorable = (string)e.Attribute(XName.Get("Ignorable", XamlLoader.Mc));
                if (ignorable == null) continue;
                foreach (var prefix in ignorable.Split(' '))
                    if (prefix.Length > 0 && e.GetNamespaceOfPrefix(prefix) == ns) return true;
            }
            return false;
        }

        // ---- types ----

        public Type ResolveType(XNamespace ns, string name, XObject at)
        {
            string key = ns.NamespaceName + "|" + name;
            Type type;
            lock (_types)
                if (_types.TryGetValue(key, out type)) return type;
            IEnumerable<string> names;
            if (ns == XamlLoader.Presentation) names = PresentationNamespaces.Select(n => n + "." + name);
            else if (ns.NamespaceName.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                // Only the namespace part is kept. The assembly named after ;assembly= is ignored,
                // and the type is searched in every assembly that Assemblies yields, with the
                // first match winning, whereas the phone's parser takes the type from the named
                // assembly.
                string clr = ns.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0];
                names = new[] { clr + "." + name };
            }
            else if (ns == XamlLoader.X && name == "String") names = new[] { "System.String" };
            else throw Error(at, "Unknown XML namespace '" + ns + "' for '" + name + "'.");
            foreach (var full in names)
                foreach (var asm in Assemblies())
                {
                    type = asm.GetType(full);
                    if (type != null)
                    {
                        lock (_types) _types[key] = type;
                        return type;
                    }
                }
            throw Error(at, "The type '" + name + "' was not found in '" + ns + "'.");
        }

        private IEnumerable<Assembly> Assemblies()
        {
            yield return typeof(UIElement).Assembly;
            if (Root != null) yield return Root.GetType().Assembly;
            if (Application.Current != null) yield return Application.Current.GetType().Assembly;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) yield return asm;
            if (Root != null)
                foreach (var reference in Root.GetType().Assembly.GetReferencedAssemblies())
                {
                    Assembly asm = null;
                    try { asm = Assembly.Load(reference); } catch (Exception) { }
                    if (asm != null) yield return asm;
                }
        }

        private Type ResolveTypeName(string qualified, XElement scope)
        {
            int colon = qualified.IndexOf(':');
            var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null) throw Error(scope, "Unknown prefix in '" + qualified + "'.");
            return ResolveType(ns, qualified.Substring(colon + 1), scope);
        }

        // ---- elements ----

        /// <summary>Builds an element (onto the existing object when given) with its attributes and content.</summary>
        public object Build(XElement e, object existing)
        {
            object obj = existing;
            if (obj == null)
            {
                var type = ResolveType(e.Name.Namespace, e.Name.LocalName, e);
                try { obj = Activator.CreateInstance(type); }
                catch (TargetInvocationException ex) { throw Error(e, "Creating '" + type.Name + "' failed: " + ex.InnerException.Message, ex.InnerException); }
            }
            _building.Add(obj);
            try
            {
                ApplyAttributes(e, obj);
                var template = obj as FrameworkTemplate;
                if (template != null)
                {
                    var scope = _outer.Concat(_building.Take(_building.Count - 1)).ToList();
                    var content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains("."));
                    template.Content = new XamlTemplateContent(Root, File, scope, content);
                }
                else ApplyChildren(e, obj);
            }
            finally { _building.RemoveAt(_building.Count - 1); }
            return obj;
        }

        private void ApplyAttributes(XElement e, object obj)
        {
            var attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration && !IsIgnorable(e, a.Name.Namespace))
                .OrderBy(a => a.Name.LocalName == "Name" ? 0 : a.Name.LocalName == "Style" ? 1 : 2).ToList();
            foreach (var a in attributes)
            {
                try
                {
                    if (a.Name.Namespace == XamlLoader.X)
                    {
                        if (a.Name.LocalName == "Name") SetName(obj, a.Value, a);
                        continue;
                    }
                    string local = a.Name.LocalName;
                    int dot = local.IndexOf('.');
                    if (dot < 0)
                    {
                        if (local == "Name") SetName(obj, a.Value, a);
                        else SetMember(obj, local, a.Value, e);
                        continue;
                    }
                    var ns = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
                    var owner = ResolveType(ns, local.Substring(0, dot), a);
                    string member = local.Substring(dot + 1);
                    if (owner.IsInstanceOfType(obj) && (Reflect.Property(obj.GetType(), member) != null || Reflect.Event(obj.GetType(), member) != null))
                        SetMember(obj, member, a.Value, e);
                    else SetAttached(owner, member, obj, a.Value, null, e);
                }
                catch (XamlParseException) { throw; }
                catch (Exception ex) { throw Error(a, "Setting '" + a.Name.LocalName + "' on '" + obj.GetType().Name + "' failed: " + ex.Message, ex); }
            }
        }

        private void SetName(object obj, string name, XObject at)
        {
            var p = Reflect.Property(obj.GetType(), "Name");
            if (p != null && p.CanWrite && p.PropertyType == typeof(string)) p.SetValue(obj, name, null);
            if (Names.ContainsKey(name)) throw Error(at, "The name '" + name + "' is already used in this scope.");
            Names[name] = obj;
        }

        private void SetMember(object obj, string name, string value, XElement e)
        {
            var ev = Reflect.Event(obj.GetType(), name);
            if (ev != null)
            {
                WireEvent(obj, ev, value, e);
                return;
            }
            var p = Reflect.Property(obj.GetType(), name);
            if (p == null) throw Error(e, "'" + obj.GetType().Name + "' has no property or event '" + name + "'.");
            if (IsMarkup(value))
            {
                var v = Markup(value, e);
                var binding = v as Binding;
                if (binding != null)
                {
                    var fe = obj as FrameworkElement;
                    if (fe != null) fe.SetBinding(p.Name, binding);
                    else if (obj is DependencyObject && binding.Source != null)
                        new BindingExpression((DependencyObject)obj, p, binding).Refresh();
                    else throw Error(e, "A binding on a '" + obj.GetType().Name + "' needs a Source.");
                }
                else p.SetValue(obj, ValueConverter.Convert(v, p.PropertyType), null);
            }
            else p.SetValue(obj, FromString(value, p.PropertyType, e), null);
        }

        private void WireEvent(object obj, EventInfo ev, string handler, XElement e)
        {
            if (Root == null) throw Error(e, "No root object to hold the handler '" + handler + "'.");
            foreach (var m in Reflect.Methods(Root.GetType(), handler))
            {
                var d = Delegate.CreateDelegate(ev.EventHandlerType, Root, m, false);
                if (d == null) continue;
                ev.AddEventHandler(obj, d);
                return;
            }
            throw Error(e, "'" + Root.GetType().Name + "' has no method '" + handler + "' fitting the event '" + ev.Name + "'.");
        }

        private void SetAttached(Type owner, string name, object obj, string text, object value, XElement e)
        {
            var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
            if (setter == null) throw Error(e, "'" + owner.Name + "' has no attached property '" + name + "'.");
            var type = setter.GetParameters()[1].ParameterType;
            if (text != null)
            {
                if (IsMarkup(text))
                {
                    value = Markup(text, e);
                    if (value is Binding) throw Error(e, "Bindings on attached properties are not supported.");
                    value = ValueConverter.Convert(value, type);
                }
                else value = FromString(text, type, e);
            }
            else value = ValueConverter.Convert(value, type);
            try { setter.Invoke(null, new[] { obj, value }); }
            catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        private object FromString(string text, Type type, XElement e)
        {
            if (type == typeof(Type)) return ResolveTypeName(text, e);
            if (type == typeof(DependencyProperty)) return PropertyOfStyle(text, e);
            return ValueConverter.FromString(text, type);
        }

        /// <summary>A Setter's Property, resolved against the enclosing Style's TargetType.</summary>
        private DependencyProperty PropertyOfStyle(string text, XElement e)
        {
            var style = _building.OfType<Style>().LastOrDefault();
            Type target;
            string name = text;
            int dot = text.IndexOf('.');
            if (dot > 0) { target = ResolveTypeName(text.Substring(0, dot), e); name = text.Substring(dot + 1); }
            else if (style != null && style.TargetType != null) target = style.TargetType;
            else throw Error(e, "No TargetType to resolve the property '" + text + "'.");
            var field = target.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field != null) return (DependencyProperty)field.GetValue(null);
            var p = Reflect.Property(target, name);
            if (p == null) throw Error(e, "'" + target.Name + "' has no property '" + name + "'.");
            return DependencyProperty.Register(name, p.PropertyType, target, null);
        }

        // ---- children ----

        private void ApplyChildren(XElement e, object obj)
        {
            var content = new List<XNode>();
            foreach (var node in e.Nodes())
            {
                var child = node as XElement;
                if (child != null)
                {
                    if (IsIgnorable(child, child.Name.Namespace)) continue;
                    if (child.Name.LocalName.Contains(".")) ApplyPropertyElement(child, obj);
                    else content.Add(child);
                }
                else if (node is XText) content.Add(node);
            }
            if (content.Count > 0) ApplyContent(e, obj, content);
        }

        private void ApplyPropertyElement(XElement pe, object obj)
        {
            string local = pe.Name.LocalName;
            int dot = local.IndexOf('.');
            var owner = ResolveType(pe.Name.Namespace, local.Substring(0, dot), pe);
            string name = local.Substring(dot + 1);
            var kids = pe.Elements().Where(k => !IsIgnorable(k, k.Name.Namespace)).ToList();
            var p = owner.IsInstanceOfType(obj) ? Reflect.Property(obj.GetType(), name) : null;
            if (p == null)
            {
                if (kids.Count != 1) throw Error(pe, "The attached property '" + local + "' takes one element.");
                SetAttached(owner, name, obj, null, Build(kids[0], null), pe);
                return;
            }
            try
            {
                var current = p.CanRead ? p.GetValue(obj, null) : null;
                var dictionary = current as ResourceDictionary;
                if (dictionary != null && !(kids.Count == 1 && typeof(ResourceDictionary).IsAssignableFrom(TypeOf(kids[0]))))
                {
                    foreach (var kid in kids) AddResource(dictionary, kid);
                }
                else if (kids.Count == 1 && p.CanWrite && p.PropertyType.IsAssignableFrom(TypeOf(kids[0])))
                {
                    p.SetValue(obj, Build(kids[0], null), null);
                }
                else if (current is IList)
                {
                    foreach (var kid in kids) ((IList)current).Add(Build(kid, null));
                }
                else if (kids.Count == 0 && p.CanWrite)
                {
                    p.SetValue(obj, FromString(pe.Value, p.PropertyType, pe), null);
                }
                else throw Error(pe, "Cannot set '" + local + "' from this content.");
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw Error(pe, "Setting '" + local + "' failed: " + ex.Message, ex); }
        }

        private Type TypeOf(XElement e)
        {
            return ResolveType(e.Name.Namespace, e.Name.LocalName, e);
        }

        /// <summary>Adds a resource under its x:Key, else its x:Name (as Silverlight does), else a Style's TargetType.</summary>
        private void AddResource(ResourceDictionary dictionary, XElement kid)
        {
            var value = Build(kid, null);
            object key = (string)kid.Attribute(XName.Get("Key", XamlLoader.X)) ?? (string)kid.Attribute(XName.Get("Name", XamlLoader.X));
            if (key == null && value is Style) key = ((Style)value).TargetType;
            if (key == null) throw Error(kid, "A resource needs an x:Key.");
            dictionary.Add(key, value);
        }

        private void ApplyContent(XElement e, object obj, List<XNode> nodes)
        {
            var dictionary = obj as ResourceDictionary;
            if (dictionary != null)
            {
                foreach (var kid in nodes.OfType<XElement>()) AddResource(dictionary, kid);
                return;
            }
            string name = Reflect.ContentProperty(obj.GetType());
            var p = name == null ? null : Reflect.Property(obj.GetType(), name);
            var current = p == null ? obj : (p.CanRead ? p.GetValue(obj, null) : null);
            var elements = nodes.OfType<XElement>().ToList();
            bool single = p != null && p.CanWrite && elements.Count == 1 && nodes.All(n => n is XElement || IsBlank(n))
                          && p.PropertyType.IsAssignableFrom(TypeOf(elements[0]));
            var list = current as IList;
            if (list != null && !single)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    var el = nodes[i] as XElement;
                    if (el != null) { list.Add(Build(el, null)); continue; }
                    string text = Text(((XText)nodes[i]).Value, i == 0, i == nodes.Count - 1);
                    if (text.Length == 0) continue;
                    if (list is InlineCollection) list.Add(new Run { Text = text });
                    else if (text.Trim().Length > 0) list.Add(text);
                }
                return;
            }
            if (p == null) throw Error(e, "'" + obj.GetType().Name + "' has no content property.");
            try
            {
                if (elements.Count == 1) p.SetValue(obj, ValueConverter.Convert(Build(elements[0], null), p.PropertyType), null);
                else if (elements.Count == 0) p.SetValue(obj, FromString(Text(e.Value, true, true), p.PropertyType, e), null);
                else throw Error(e, "'" + obj.GetType().Name + "." + p.Name + "' takes one element.");
            }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw Error(e, "Setting the content of '" + obj.GetType().Name + "' failed: " + ex.Message, ex); }
        }

        private static bool IsBlank(XNode n)
        {
            var t = n as XText;
            return t != null && string.IsNullOrWhiteSpace(t.Value);
        }

        /// <summary>XAML white space: runs collapse to one space, and it is dropped at the start and end of the content.</summary>
        private static string Text(string raw, bool first, bool last)
        {
            string s = Regex.Replace(raw, @"\s+", " ");
            if (first) s = s.TrimStart();
            if (last) s = s.TrimEnd();
            return s;
        }

        // ---- markup extensions ----

        private static bool IsMarkup(string value)
        {
            // A value starting with {} counts as plain text, yet SetMember and SetAttached hand it
            // to FromString with the {} still in front, whereas XAML drops that escape before
            // using the rest.
            return value.StartsWith("{") && !value.StartsWith("{}");
        }

        private object Markup(string text, XElement e)
        {
            text = text.Trim();
            if (!text.EndsWith("}")) throw Error(e, "Unclosed markup extension '" + text + "'.");
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOfAny(new[] { ' ', ',' });
            string kind = space < 0 ? body : body.Substring(0, space);
            var args = Split(space < 0 ? "" : body.Substring(space + 1));
            var positional = args.Where(a => TopLevelEquals(a) < 0).ToList();
            var named = args.Where(a => TopLevelEquals(a) >= 0)
                .ToDictionary(a => a.Substring(0, TopLevelEquals(a)).Trim(), a => a.Substring(TopLevelEquals(a) + 1).Trim());
            switch (kind)
            {
                case "StaticResource":
                    string key = positional.Count > 0 ? positional[0] : named["ResourceKey"];
                    return Resource(key, e);
                case "x:Null":
                    return null;
                case "Binding":
                    var b = new Binding(positional.Count > 0 ? positional[0] : null);
                    foreach (var pair in named)
                    {
                        object v = IsMarkup(pair.Value) ? Markup(pair.Value, e) : Unquote(pair.Value);
                        switch (pair.Key)
                        {
                            case "Path": b.Path = new PropertyPath((string)v); break;
                            case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), (string)v, true); break;
                            case "UpdateSourceTrigger": b.UpdateSourceTrigger = (UpdateSourceTrigger)Enum.Parse(typeof(UpdateSourceTrigger), (string)v, true); break;
                            case "Source": b.Source = v; break;
                            case "ElementName": b.ElementName = (string)v; break;
                            case "Converter": b.Converter = (IValueConverter)v; break;
                            case "ConverterParameter": b.ConverterParameter = v; break;
                            case "FallbackValue": b.FallbackValue = v; break;
                            case "TargetNullValue": b.TargetNullValue = v; break;
                            // Binding settings that Silverlight's Binding also has, such as
                            // ValidatesOnExceptions and NotifyOnValidationError, throw here
                            // instead of being applied.
                            default: throw Error(e, "Unsupported binding setting '" + pair.Key + "'.");
                        }
                    }
                    return b;
                // Silverlight also accepts TemplateBinding and RelativeSource here, but this stub
                // throws for them.
                default:
                    throw Error(e, "Unsupported markup extension '{" + kind + "}'.");
            }
        }

        private static string Unquote(string s)
        {
            return s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2) : s;
        }

        private static int TopLevelEquals(string arg)
        {
            int depth = 0;
            for (int i = 0; i < arg.Length; i++)
            {
                if (arg[i] == '{') depth++;
                else if (arg[i] == '}') depth--;
                else if (arg[i] == '\'' ) return -1;
                else if (arg[i] == '=' && depth == 0) return i;
            }
            return -1;
        }

        private static List<string> Split(string args)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in args)
            {
                if (c == '\'' && depth == 0) quoted = !quoted;
                if (!quoted && c == '{') depth++;
                if (!quoted && c == '}') depth--;
                if (c == ',' && depth == 0 && !quoted)
                {
                    result.Add(current.ToString().Trim());
                    current.Clear();
                }
                else current.Append(c);
            }
            if (current.ToString().Trim().Length > 0) result.Add(current.ToString().Trim());
            return result;
        }

        /// <summary>
        /// {StaticResource}: the resources of the elements being built (innermost first), then those around a
        /// template's definition, then Application.Current.Resources, then the phone theme.
        /// </summary>
        private object Resource(string key, XElement e)
        {
            object value;
            foreach (var holder in _outer.Concat(_building).Reverse())
                if (TryResource(holder, key, out value)) return value;
            if (Application.Current != null && Application.Current.Resources.TryGetLocal(key, out value)) return value;
            if (Theme.Resources.TryGetLocal(key, out value)) return value;
            throw Error(e, "Cannot find a resource with the key '" + key + "'.");
        }

        private static bool TryResource(object holder, string key, out object value)
        {
            value = null;
            var fe = holder as FrameworkElement;
            if (fe != null) return fe.HasResources && fe.Resources.TryGetLocal(key, out value);
            var app = holder as Application;
            if (app != null) return app.Resources.TryGetLocal(key, out value);
            var dictionary = holder as ResourceDictionary;
            return dictionary != null && dictionary.TryGetLocal(key, out value);
        }
    }
}
