// Stand-in for the phone itself: starts the app as the phone does, shows its screen as text and
// delivers the user's taps, holds, typing, back key and message box answers as typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using PhoneStandIn;

namespace PhoneHost
{
    public class Host
    {
        /// <summary>One shown element: Line is what the screen prints (null for texts inside a
        /// button, kept for finding), Text what it is found by, Owner the button it is part of.</summary>
        private class Shown
        {
            public UIElement Element;
            public string Name, Text, Line;
            public Shown Owner;
        }

        private static Host _current;
        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly StringBuilder _out = new StringBuilder();

        /// <summary>Answers for the next message boxes; when empty, the input is asked.</summary>
        public readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        static Host()
        {
            Device.Reported += what => { if (_current != null) _current._out.Append("* ").Append(what).Append('\n'); };
        }

        /// <summary>input/output: the console when a person answers message boxes; null in tests.</summary>
        public Host(TextReader input = null, TextWriter output = null)
        {
            _input = input;
            _output = output;
        }

        public bool IsRunning { get { return Phone.IsRunning; } }

        /// <summary>Starts the app on the phone in phoneDir at uri (null: the manifest's default page).</summary>
        public string Start(string phoneDir, string uri)
        {
            _current = this;
            Device.AnswerMessageBox = AnswerMessageBox;
            Device.Folder = phoneDir ?? "phone";  // the app's store is in it: a phone where the app never ran has none
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            var tile = uri == null ? null : Device.ReadLines("tiles.txt").Select(l => l.Split('\t')).FirstOrDefault(f => f[0] == uri);
            if (tile != null) _out.Append("* tile tapped: ").Append(uri).Append(" \"").Append(tile[1]).Append('"')
                .Append(tile.Length > 2 && tile[2].Length > 0 ? " count " + tile[2] : "").Append('\n');
            Phone.Launch(typeof(Nokia.SpamFilter.UI.App), LaunchUri(uri));
            return Flush() + Screen();
        }

        /// <summary>The page the phone opens: the manifest's default page (null), a link of a protocol the manifest
        /// declares (scheme:rest) as its NavUriFragment on /Protocol, or the uri as given (call history, tiles).</summary>
        private static string LaunchUri(string uri)
        {
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            if (uri == null)
                return "/" + (string)manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            int colon = uri.IndexOf(':');
            var protocol = colon <= 0 ? null : manifest.Descendants()
                .FirstOrDefault(e => e.Name.LocalName == "Protocol" && (string)e.Attribute("Name") == uri.Substring(0, colon));
            return protocol == null ? uri : "/Protocol?" + ((string)protocol.Attribute("NavUriFragment")).Replace("%s", Uri.EscapeDataString(uri));
        }

        /// <summary>Executes one command line; returns its output and the screen after it.</summary>
        public string Run(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0];
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            if (Phone.IsRunning) Phone.Pump();  // work posted meanwhile (timers) runs before the command
            var said = Do(verb, arg);
            if (said != null) _out.Append(said).Append('\n');
            return Flush() + Screen();
        }

        private string Do(string verb, string arg)
        {
            if (verb == "screen") return null;
            if (verb == "ok" || verb == "cancel") return Answer(verb == "ok");
            if (verb == "save-name") { SavePhoneNumberTask.NameToSave = arg; return null; }
            if (!Phone.IsRunning) return "the app is not running";
            switch (verb)
            {
                case "back": Phone.Back(); return null;
                case "quit": Phone.Quit(); return null;
                case "tap":
                case "hold":
                {
                    var found = Find(arg);
                    if (found == null) return "not found: " + arg;
                    // the label inside a check box or toggle switch stands for it; inside a button the
                    // text itself is tapped, as handlers read the tapped text's DataContext
                    var e = found.Owner != null && IsToggle(found.Owner.Element) ? found.Owner.Element : found.Element;
                    if (verb == "tap") Phone.Tap(e); else Phone.Hold(e);
                    return null;
                }
                case "check":
                case "uncheck":
                {
                    var found = Find(arg);
                    var e = found == null ? null : found.Owner != null && !IsToggle(found.Element) ? found.Owner.Element : found.Element;
                    bool? state = e is ToggleSwitch ? ((ToggleSwitch)e).IsChecked : e is CheckBox ? ((CheckBox)e).IsChecked : null;
                    if (!IsToggle(e)) return "no toggle: " + arg;
                    if ((state == true) != (verb == "check")) Phone.Tap(e);
                    return null;
                }
                case "type":
                {
                    var words = arg.Split(new[] { ' ' }, 2);
                    var found = Find(words[0]);
                    var box = found == null ? null : found.Element as TextBox;
                    DateTime time;
                    if (found != null && found.Element is DateTimePickerBase && DateTime.TryParse(words.Length > 1 ? words[1] : "", out time))
                    {
                        Phone.Pick((DateTimePickerBase)found.Element, time);
                        return null;
                    }
                    if (box == null) return "no text box: " + words[0];
                    Phone.Type(box, words.Length > 1 ? words[1] : "");
                    return null;
                }
                case "appbar":
                case "menu":
                {
                    var bar = Phone.Page == null ? null : Phone.Page.ApplicationBar;
                    var entries = bar == null || !bar.IsVisible ? null : verb == "appbar" ? bar.Buttons : bar.MenuItems;
                    int n;
                    if (entries == null || !int.TryParse(arg, out n) || n < 0 || n >= entries.Count) return "no " + verb + " " + arg;
                    Phone.Click(entries[n]);
                    return null;
                }
                case "item":
                {
                    var items = OpenMenus().SelectMany(m => m.Items.Cast<object>()).ToList();
                    int n;
                    var item = items.FirstOrDefault(i => HeaderOf(i) == arg && !IsCollapsed(i))
                               ?? (int.TryParse(arg, out n) && n >= 0 && n < items.Count ? items[n] : null);
                    if (item == null) return "no menu item: " + arg;
                    Phone.Click(item);
                    return null;
                }
            }
            return "unknown command: " + verb;
        }

        /// <summary>ok/cancel: taps the open prompt's button, or answers the next message box.</summary>
        private string Answer(bool ok)
        {
            if (Phone.IsRunning)
            {
                var button = Scan(true).FirstOrDefault(s => s.Name == (ok ? "ButtonOk" : "ButtonCancel"));
                if (button != null) { Phone.Tap(button.Element); return null; }
            }
            // An answer typed while no box is open is queued for the next message box, whereas the
            // phone takes an answer only while a box is shown.
            Answers.Enqueue(ok ? MessageBoxResult.OK : MessageBoxResult.Cancel);
            return "(answer for the next message box: " + (ok ? "ok" : "cancel") + ")";
        }

        private MessageBoxResult AnswerMessageBox(string text, string caption, MessageBoxButton button)
        {
            _out.Append("messagebox: ").Append(caption).Append('\n').Append("  ").Append(text).Append('\n')
                .Append(button == MessageBoxButton.OKCancel ? "  [ok] [cancel]\n" : "  [ok]\n");
            // With no queued answer and no input, the box closes at once with None, which is
            // printed as the back key, whereas MessageBox.Show on the phone waits for the user.
            MessageBoxResult answer = MessageBoxResult.None;
            if (Answers.Count > 0) answer = Answers.Dequeue();
            else if (_input != null)
            {
                if (_output != null) _output.Write(Flush());
                for (string line; (line = _input.ReadLine()) != null;)
                {
                    line = line.Trim();
                    if (line == "ok") { answer = MessageBoxResult.OK; break; }
                    if (line == "cancel" && button == MessageBoxButton.OKCancel) { answer = MessageBoxResult.Cancel; break; }
                    _output?.WriteLine(button == MessageBoxButton.OKCancel ? "answer ok or cancel" : "answer ok");
                }
            }
            _out.Append("  > ").Append(answer == MessageBoxResult.None ? "(back)" : answer.ToString().ToLowerInvariant()).Append('\n');
            return answer;
        }

        private string Flush()
        {
            var s = _out.ToString();
            _out.Clear();
            return s;
        }

        // ---- the screen ----

        public string Screen()
        {
            if (!Phone.IsRunning) return "== the app is closed\n";
            var page = Phone.Page;
            var sb = new StringBuilder();
            sb.Append("== ").Append(page == null ? "(no page)" : page.GetType().Name).Append(' ')
              .Append(Phone.Frame.CurrentSource).Append('\n');
            if (page == null) return sb.ToString();
            var shown = new List<Shown>();
            Walk(page, "", shown, null, true);
            foreach (var s in shown) if (s.Line != null) sb.Append(s.Line).Append('\n');

            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible && bar.Buttons.Count + bar.MenuItems.Count > 0)
            {
                sb.Append("appbar:");
                for (int i = 0; i < bar.Buttons.Count; i++)
                {
                    var b = (Microsoft.Phone.Shell.ApplicationBarIconButton)bar.Buttons[i];
                    sb.Append(' ').Append(i).Append(b.IsEnabled ? " [" + b.Text + "]" : " (" + b.Text + ")");
                }
                sb.Append(" | menu:");
                for (int i = 0; i < bar.MenuItems.Count; i++)
                {
                    var m = (Microsoft.Phone.Shell.ApplicationBarMenuItem)bar.MenuItems[i];
                    sb.Append(' ').Append(i).Append(m.IsEnabled ? " " + m.Text : " (" + m.Text + ")");
                }
                sb.Append('\n');
            }
            foreach (var popup in Phone.OpenPopups)
            {
                if (popup.Child == null || popup.Child is ContextMenu) continue;
                sb.Append("popup:\n");
                var inPopup = new List<Shown>();
                Walk(popup.Child, "  ", inPopup, null, true);
                foreach (var s in inPopup) if (s.Line != null) sb.Append(s.Line).Append('\n');
            }
            var items = OpenMenus().SelectMany(m => m.Items.Cast<object>()).ToList();
            if (items.Count > 0)
            {
                sb.Append("context:");
                for (int i = 0; i < items.Count; i++)
                    if (!IsCollapsed(items[i])) sb.Append(' ').Append(i).Append(' ').Append(HeaderOf(items[i]));
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>Shown elements: the open popups' first (they are on top), then the page's.</summary>
        private List<Shown> Scan(bool popupsOnly = false)
        {
            var shown = new List<Shown>();
            foreach (var popup in Phone.OpenPopups)
                if (popup.Child != null) Walk(popup.Child, "", shown, null, true);
            if (!popupsOnly && Phone.Page != null) Walk(Phone.Page, "", shown, null, true);
            return shown;
        }

        private List<ContextMenu> OpenMenus()
        {
            var menus = new List<ContextMenu>();
            foreach (var popup in Phone.OpenPopups)
                if (popup.Child is ContextMenu && ((ContextMenu)popup.Child).IsOpen) menus.Add((ContextMenu)popup.Child);
            foreach (var s in Scan())
            {
                var fe = s.Element as FrameworkElement;
                var menu = fe == null ? null : ContextMenuService.GetContextMenu(fe);
                if (menu != null && menu.IsOpen && !menus.Contains(menu)) menus.Add(menu);
            }
            return menus;
        }

        private static bool IsToggle(UIElement e) { return e is ToggleSwitch || e is CheckBox; }

        private static bool IsCollapsed(object o) { return o is UIElement && ((UIElement)o).Visibility == Visibility.Collapsed; }

        /// <summary>Finds a shown element by x:Name, else by its shown text (exactly, in any case, then
        /// a part of it); "text n" picks the n-th (from 0) of several.</summary>
        private Shown Find(string arg)
        {
            var shown = Scan();
            var found = Matches(shown, arg);
            int n = 0, space = arg.LastIndexOf(' ');
            if (found.Count == 0 && space > 0 && int.TryParse(arg.Substring(space + 1), out n))
                found = Matches(shown, arg.Substring(0, space));
            return n >= 0 && n < found.Count ? found[n] : null;
        }

        private static List<Shown> Matches(List<Shown> shown, string what)
        {
            var byName = shown.Where(s => s.Name == what).ToList();
            if (byName.Count > 0) return byName;
            for (int pass = 0; pass < 3; pass++)
            {
                var found = new List<Shown>();
                foreach (var s in shown)
                {
                    if (s.Text == null || (s.Owner != null && found.Contains(s.Owner))) continue;
                    if (pass == 0 ? s.Text == what
                        : pass == 1 ? string.Equals(s.Text, what, StringComparison.OrdinalIgnoreCase)
                        : s.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0)
                        found.Add(s);
                }
                if (found.Count > 0) return found;
            }
            return new List<Shown>();
        }

        /// <summary>Walks the visible tree; print=false keeps elements for finding without lines.</summary>
        private static void Walk(DependencyObject d, string indent, List<Shown> into, Shown owner, bool print)
        {
            var u = d as UIElement;
            if (u == null || u.Visibility != Visibility.Visible || d is Image && string.IsNullOrEmpty(((Image)d).Name)) return; // a named image is found, not printed
            var fe = d as FrameworkElement;
            var name = fe == null || string.IsNullOrEmpty(fe.Name) ? null : fe.Name;
            var named = name == null ? "" : name + " ";
            var s = new Shown { Element = u, Name = name, Owner = owner };
            if (d is TextBlock)
            {
                s.Text = TextOf((TextBlock)d);
                if (s.Text.Length > 0) s.Line = indent + s.Text;
            }
            else if (d is TextBox)
                s.Line = indent + (name ?? "textbox") + ": [" + ((TextBox)d).Text + "]";
            else if (d is ToggleSwitch)
            {
                var ts = (ToggleSwitch)d;
                s.Text = HeaderOf(ts) ?? Label(ts);
                s.Line = indent + named + s.Text + ": " + (ts.IsChecked == true ? "on" : "off") + Disabled(ts);
            }
            else if (d is CheckBox || d is Button || d is HyperlinkButton)
            {
                var c = (ContentControl)d;
                var label = Label(c);
                // found by its own text content; content elements and templates are found by their texts
                if (c.Content != null && !(c.Content is UIElement)) s.Text = label;
                s.Line = indent + named + (d is CheckBox ? (((CheckBox)d).IsChecked == true ? "[x] " : "[ ] ") + label
                                                         : "[" + label + "]") + Disabled(c);
            }
            else if (d is Control && HeaderOf(d) != null)
            {
                s.Text = HeaderOf(d);
                s.Line = indent + named + s.Text + ": " + ValueOf(d) + Disabled((Control)d);
            }
            else
            {
                bool isList = d is ItemsControl || d is LongListSelector;
                var children = Children(d);
                for (int i = 0; i < children.Count; i++)
                {
                    int from = into.Count;
                    Walk(children[i], isList ? indent + "  " : indent, into, owner, print);
                    if (!isList) continue;
                    var first = into.Skip(from).FirstOrDefault(x => x.Line != null);
                    if (first != null) first.Line = indent + "  #" + i + " " + first.Line.Substring(indent.Length + 2);
                }
                if (name != null) into.Add(s); // found by name, not printed
                return;
            }
            if (!print) s.Line = null;
            into.Add(s);
            if (d is ListPicker) // its items, as when opened: a tap on one selects it
                foreach (var child in Children(d)) Walk(child, indent + "  ", into, null, print);
            if (d is ContentControl)
                foreach (var child in Children(d)) Walk(child, indent, into, s, false);
        }

        /// <summary>Visual children; a content element the tree does not list counts as the child.</summary>
        private static List<DependencyObject> Children(DependencyObject d)
        {
            var children = new List<DependencyObject>();
            int count = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < count; i++) children.Add(VisualTreeHelper.GetChild(d, i));
            if (count == 0 && d is ContentControl && ((ContentControl)d).Content is UIElement)
                children.Add((UIElement)((ContentControl)d).Content);
            return children;
        }

        private static string TextOf(TextBlock tb)
        {
            if (!string.IsNullOrEmpty(tb.Text)) return tb.Text.Replace("\r", "").Replace('\n', ' ');
            var sb = new StringBuilder();
            for (int i = 0; i < tb.Inlines.Count; i++)
                if (tb.Inlines[i] is System.Windows.Documents.Run) sb.Append(((System.Windows.Documents.Run)tb.Inlines[i]).Text);
            return sb.ToString();
        }

        /// <summary>What a button shows: its text content, else the texts of its content or template.</summary>
        private static string Label(ContentControl c)
        {
            if (c.Content is string) return (string)c.Content;
            var texts = new List<Shown>();
            foreach (var child in Children(c)) Walk(child, "", texts, null, false);
            var shown = texts.Where(t => !string.IsNullOrEmpty(t.Text)).Select(t => t.Text).ToList();
            if (shown.Count > 0) return string.Join(" | ", shown);
            return c.Content == null || c.Content is UIElement ? "" : c.Content.ToString();
        }

        private static string Disabled(Control c) { return c.IsEnabled ? "" : " (disabled)"; }

        // Header and value of the toolkit's pickers and menu items, read by name as they differ per control.
        private static string HeaderOf(object o)
        {
            var p = o.GetType().GetProperty("Header");
            var v = p == null ? null : p.GetValue(o);
            return v == null ? null : v.ToString();
        }

        private static string ValueOf(object o)
        {
            foreach (var prop in new[] { "SelectedItem", "ValueString", "Value" })
            {
                var p = o.GetType().GetProperty(prop);
                if (p != null) return Convert.ToString(p.GetValue(o));
            }
            return "";
        }
    }
}
