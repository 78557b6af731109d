// Stand-in for System.Windows.Application: the app object (resources, root visual, lifetime objects),
// LoadComponent reading a page's embedded XAML, Terminate, and unhandled-exception delivery.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Resources;

namespace System.Windows
{
    public class Application
    {
        private static Exception _reported;
        private readonly ResourceDictionary _resources = new ResourceDictionary();
        private readonly List<object> _lifetimeObjects = new List<object>();
        private readonly SilverlightHost _host = new SilverlightHost();

        public Application() { Current = this; }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get { return _resources; } }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get { return _host; } }
        public IList ApplicationLifetimeObjects { get { return _lifetimeObjects; } }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Ends the app's run: queued work is dropped and nothing more is raised.</summary>
        public void Terminate() { PhoneStandIn.Phone.End(); }

        /// <summary>Builds the XAML embedded at the URI's path ("/Asm;component/Views/X.xaml") onto the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = ResourcePath(resourceLocator);
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(path))
            {
                if (stream == null) throw new XamlParseException("No XAML resource '" + path + "' in " + component.GetType().Assembly.GetName().Name + ".");
                using (var reader = new StreamReader(stream))
                    PhoneStandIn.XamlLoader.Load(component, reader.ReadToEnd(), path);
            }
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            if (Current == null) return null;
            var stream = Current.GetType().Assembly.GetManifestResourceStream(ResourcePath(uriResource));
            return stream == null ? null : new StreamResourceInfo(stream, null);
        }

        internal static string ResourcePath(Uri uri)
        {
            string path = uri.OriginalString;
            int i = path.IndexOf(";component/", StringComparison.Ordinal);
            if (i >= 0) path = path.Substring(i + ";component/".Length);
            int q = path.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) path = path.Substring(0, q);
            return path.TrimStart('/');
        }

        /// <summary>
        /// Hands an exception that escaped app code to Application.UnhandledException; when no handler marks it
        /// handled the phone closes the app. Returns whether it was handled.
        /// </summary>
        internal static bool ReportUnhandled(Exception ex)
        {
            _reported = ex;
            PhoneStandIn.Phone.Exceptions.Add(ex);
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            var app = Current;
            if (app != null && app.UnhandledException != null) app.UnhandledException(app, args);
            if (!args.Handled) PhoneStandIn.Phone.End();
            return args.Handled;
        }

        /// <summary>Runs app code as the phone does: an exception goes to UnhandledException, and is rethrown only when unhandled.</summary>
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                if (ex == _reported || !ReportUnhandled(ex)) throw;
            }
        }
    }
}
