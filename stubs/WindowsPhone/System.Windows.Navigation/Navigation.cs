// Stand-in for System.Windows.Navigation: the page's view of its frame (NavigationService), the query string
// (NavigationContext), journal entries, event arguments and URI mapping.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New = 0, Back = 1, Forward = 2, Refresh = 3, Reset = 4 }

    public sealed class NavigationService
    {
        private readonly Frame _frame;

        internal NavigationService(Frame frame) { _frame = frame; }

        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
        public void GoForward() { throw new InvalidOperationException("There is no forward navigation on the phone."); }
        public bool CanGoBack { get { return _frame.CanGoBack; } }
        public bool CanGoForward { get { return false; } }
        public Uri CurrentSource { get { return _frame.CurrentSource; } }
        public Uri Source { get { return _frame.Source; } set { _frame.Navigate(value); } }
        public IEnumerable<JournalEntry> BackStack { get { return _frame.Journal; } }
        public JournalEntry RemoveBackEntry() { return _frame.RemoveBackEntry(); }

        public event NavigatedEventHandler Navigated { add { _frame.Navigated += value; } remove { _frame.Navigated -= value; } }
        public event NavigationFailedEventHandler NavigationFailed { add { _frame.NavigationFailed += value; } remove { _frame.NavigationFailed -= value; } }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString) { QueryString = queryString; }

        /// <summary>The decoded query of the page's URI; the page may change it.</summary>
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Page page) { Source = source; Page = page; }

        /// <summary>The URI as it was navigated to (before mapping).</summary>
        public Uri Source { get; set; }
        internal Page Page { get; private set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) : this(content, uri, NavigationMode.New) { }
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            // IsNavigationInitiator is always true here. On the phone it is false when the
            // navigation comes from outside the app, such as returning to the app or leaving it.
            Content = content; Uri = uri; NavigationMode = mode; IsNavigationInitiator = true;
        }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsNavigationInitiator { get; private set; }
    }

    public sealed class NavigatingCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// IsCancelable is always true here. On the phone it is false for navigations that cannot
        /// be stopped, such as leaving the app.
        /// </summary>
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; IsCancelable = true; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsCancelable { get; private set; }
        /// <summary>
        /// This is fixed at true, unlike the phone, where it is false for navigations from or to
        /// outside the app.
        /// </summary>
        public bool IsNavigationInitiator { get { return true; } }
    }

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    /// <summary>Maps by the first UriMapping whose pattern matches; "{name}" in a pattern takes any text.</summary>
    [Markup.ContentProperty("UriMappings")]
    public sealed class UriMapper : UriMapperBase
    {
        private readonly Collection<UriMapping> _mappings = new Collection<UriMapping>();

        public Collection<UriMapping> UriMappings { get { return _mappings; } }

        public override Uri MapUri(Uri uri)
        {
            foreach (var m in _mappings)
            {
                var mapped = m.MapUri(uri);
                if (mapped != null) return mapped;
            }
            return uri;
        }
    }

    public sealed class UriMapping
    {
        public Uri Uri { get; set; }
        public Uri MappedUri { get; set; }

        public Uri MapUri(Uri uri)
        {
            var names = new List<string>();
            string pattern = "^" + Regex.Replace(Regex.Escape(Uri.OriginalString), @"\\\{(\w+)}", m =>
            {
                names.Add(m.Groups[1].Value);
                return "(?<" + m.Groups[1].Value + ">.*)";
            }) + "$";
            var match = Regex.Match(uri.OriginalString, pattern);
            if (!match.Success) return null;
            string mapped = names.Aggregate(MappedUri.OriginalString, (s, n) => s.Replace("{" + n + "}", match.Groups[n].Value));
            return new Uri(mapped, UriKind.RelativeOrAbsolute);
        }
    }
}
