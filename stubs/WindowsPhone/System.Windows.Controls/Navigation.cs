// Stand-in for System.Windows.Controls.Page and Frame: navigation as on the phone. A navigation is queued on the
// dispatcher, maps its URI, finds the page's XAML in the app assembly by path, creates its x:Class and keeps
// the pages left behind on a back stack.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public string Title { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void RaiseNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }

    public class Frame : ContentControl
    {
        private readonly List<JournalEntry> _journal = new List<JournalEntry>();   // newest first
        private readonly NavigationService _service;
        private object _pending;

        public Frame() { _service = new NavigationService(this); }

        public UriMapperBase UriMapper { get; set; }
        public Uri CurrentSource { get; private set; }
        public Uri Source { get { return CurrentSource; } set { Navigate(value); } }
        public bool CanGoBack { get { return _journal.Count > 0; } }
        public bool CanGoForward { get { return false; } }
        internal IEnumerable<JournalEntry> Journal { get { return _journal.ToList(); } }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>Queues the navigation; it runs after the current handler. A later request replaces a pending one.</summary>
        public bool Navigate(Uri source)
        {
            if (source == null) throw new ArgumentNullException("source");
            var request = new object();
            _pending = request;
            Dispatcher.Post(() => { if (_pending == request) { _pending = null; NavigateNow(source); } });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back: the back stack is empty.");
            var request = new object();
            _pending = request;
            Dispatcher.Post(() => { if (_pending == request) { _pending = null; GoBackNow(); } });
        }

        public void GoForward() { throw new InvalidOperationException("There is no forward navigation on the phone."); }

        /// <summary>Drops the newest back entry; null when there is none.</summary>
        public JournalEntry RemoveBackEntry()
        {
            if (_journal.Count == 0) return null;
            var entry = _journal[0];
            _journal.RemoveAt(0);
            return entry;
        }

        /// <summary>
        /// The user goes to another phone app and comes back to this page, as a dormant app resumes: the page is
        /// navigated from (to app://external/), whileAway runs, then the page is shown again (NavigationMode.Back).
        /// </summary>
        internal void Away(Action whileAway)
        {
            var page = Content as Page;
            var source = CurrentSource;
            if (page != null) Application.Guard(() => page.RaiseNavigatedFrom(new NavigationEventArgs(null, new Uri("app://external/"), NavigationMode.New)));
            whileAway();
            if (page != null && Content == page) Show(page, source, NavigationMode.Back);
        }

        private void NavigateNow(Uri source)
        {
            var mapped = UriMapper != null ? UriMapper.MapUri(source) : source;
            string text = mapped.OriginalString;
            int q = text.IndexOf('?');
            string path = q < 0 ? text : text.Substring(0, q);
            string query = q < 0 ? "" : text.Substring(q + 1);

            var old = Content as Page;
            if (old != null)
            {
                var leaving = new NavigatingCancelEventArgs(source, NavigationMode.New);
                old.RaiseNavigatingFrom(leaving);
                var h = Navigating;
                if (h != null) h(this, leaving);
                if (leaving.Cancel) return;
            }

            Page page;
            try { page = CreatePage(path); }
            catch (Exception ex)
            {
                PhoneStandIn.Phone.Exceptions.Add(ex);
                var failed = new NavigationFailedEventArgs(source, ex);
                var h = NavigationFailed;
                if (h != null) h(this, failed);
                if (!failed.Handled && !Application.ReportUnhandled(ex)) throw;
                return;
            }
            page.NavigationContext = new NavigationContext(ParseQuery(query));
            page.NavigationService = _service;

            if (old != null)
            {
                old.RaiseNavigatedFrom(new NavigationEventArgs(page, source, NavigationMode.New));
                _journal.Insert(0, new JournalEntry(CurrentSource, old));
            }
            Show(page, source, NavigationMode.New);
        }

        private void GoBackNow()
        {
            if (_journal.Count == 0) return;
            var entry = _journal[0];
            var old = Content as Page;
            if (old != null)
            {
                var leaving = new NavigatingCancelEventArgs(entry.Source, NavigationMode.Back);
                old.RaiseNavigatingFrom(leaving);
                var h = Navigating;
                if (h != null) h(this, leaving);
                if (leaving.Cancel) return;
            }
            _journal.RemoveAt(0);
            if (old != null) old.RaiseNavigatedFrom(new NavigationEventArgs(entry.Page, entry.Source, NavigationMode.Back));
            Show(entry.Page, entry.Source, NavigationMode.Back);
        }

        /// <summary>Makes the page the frame's content, then raises Navigated, OnNavigatedTo and Loaded.</summary>
        private void Show(Page page, Uri source, NavigationMode mode)
        {
            IsLoaded = false;   // the new page is loaded only after OnNavigatedTo
            Content = page;
            CurrentSource = source;
            var args = new NavigationEventArgs(page, source, mode);
            Application.Guard(() =>
            {
                var h = Navigated;
                if (h != null) h(this, args);
            });
            Application.Guard(() => page.RaiseNavigatedTo(args));
            if (Content != page) return;
            IsLoaded = true;
            page.RaiseLoaded();
            Application.Guard(page.UpdateLayout);
        }

        private static Page CreatePage(string path)
        {
            var app = Application.Current;
            var assembly = app.GetType().Assembly;
            string resource = Application.ResourcePath(new Uri(path, UriKind.RelativeOrAbsolute));
            var stream = assembly.GetManifestResourceStream(resource);
            if (stream == null) throw new InvalidOperationException("No XAML was found at the location '" + path + "'.");
            string cls;
            using (stream) cls = (string)XDocument.Load(stream).Root.Attribute(XName.Get("Class", PhoneStandIn.XamlLoader.X));
            var type = cls == null ? null : assembly.GetType(cls);
            if (type == null) throw new InvalidOperationException("The XAML at '" + path + "' names no page class (" + cls + ").");
            try { return (Page)Activator.CreateInstance(type); }
            catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        private static IDictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>();
            foreach (var part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? part : part.Substring(0, eq));
                values[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(eq + 1));
            }
            return values;
        }

        /// <summary>
        /// This stub always reports a fixed 480 by 800 render size, whatever the content or screen,
        /// whereas a real frame gets its size from layout and the device's screen.
        /// </summary>
        internal override Size GetRenderSize() { return new Size(480, 800); }
    }
}
