// Stand-in glue: the phone's side of the app's run. The host (stubs/PhoneHost) and tests drive the app through it
// as the phone's shell and touch screen would: launch, taps, holds, typing, the back key, quitting.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    public static class Phone
    {
        private static PhoneApplicationFrame _frame;

        /// <summary>False after Application.Terminate(), after Back on the first page, after Quit or a crash.</summary>
        public static bool IsRunning { get; private set; }

        /// <summary>Every exception the phone met in the app's run: failed navigations and unhandled exceptions, handled or not.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static PhoneApplicationFrame Frame
        {
            get { return (Application.Current == null ? null : Application.Current.RootVisual as PhoneApplicationFrame) ?? _frame; }
        }

        public static PhoneApplicationPage Page { get { return Frame == null ? null : Frame.Content as PhoneApplicationPage; } }

        public static IEnumerable<Popup> OpenPopups { get { return Popup.Open.ToList(); } }

        /// <summary>Starts the app as the phone does: creates it, raises Launching, navigates to the URI and pumps.</summary>
        public static void Launch(Type appType, string uri)
        {
            Dispatcher.Current.Reset(false);
            Popup.Open.Clear();
            Control.ResetFocus();
            Exceptions.Clear();
            IsRunning = true;
            Application app;
            try { app = (Application)Activator.CreateInstance(appType); }
            catch (TargetInvocationException ex) { IsRunning = false; System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
            var rootFrame = appType.GetProperty("RootFrame", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            _frame = (rootFrame == null ? null : rootFrame.GetValue(app, null) as PhoneApplicationFrame) ?? app.RootVisual as PhoneApplicationFrame;
            if (_frame == null) throw new InvalidOperationException(appType.Name + " made no PhoneApplicationFrame (RootFrame).");
            Run(() =>
            {
                if (PhoneApplicationService.Current != null) PhoneApplicationService.Current.RaiseLaunching();
                _frame.Navigate(new Uri(uri, UriKind.RelativeOrAbsolute));
            });
        }

        /// <summary>Runs queued dispatcher work (navigations, BeginInvoke, timer posts) until the queue is empty.</summary>
        public static void Pump()
        {
            Action next;
            while (IsRunning && (next = Dispatcher.Current.Next()) != null) Application.Guard(next);
        }

        /// <summary>
        /// The hardware back key: BackKeyPress and OnBackKeyPress on the page; unless cancelled the frame goes back,
        /// or on the first page the app closes (Closing).
        /// </summary>
        public static void Back()
        {
            Run(() =>
            {
                var page = Page;
                var e = new CancelEventArgs();
                if (page != null) page.PressBack(e);
                if (e.Cancel || !IsRunning) return;
                if (Frame.CanGoBack) Frame.GoBack();
                else Close(false);
            });
        }

        /// <summary>The user leaves the app for good: Deactivated, then Closing, then the run ends.</summary>
        public static void Quit()
        {
            Run(() => Close(true));
        }

        /// <summary>
        /// A tap on the element: when it and its parents can be hit, the nearest button, toggle or link reacts first
        /// (click, toggle, navigate), then Tap bubbles from the element up through its parents until handled.
        /// </summary>
        public static void Tap(UIElement e)
        {
            Run(() =>
            {
                if (!CanHit(e)) return;
                for (var el = e; el != null; el = el.LogicalParent as UIElement)
                    if (el.OnOwnTap()) break;
                Route(e, (el, args) => el.RaiseTap(args));
            });
        }

        /// <summary>A hold: Hold bubbles like Tap; an owner of a context menu opens it (ContextMenuService).</summary>
        public static void Hold(UIElement e)
        {
            Run(() =>
            {
                if (!CanHit(e)) return;
                Route(e, (el, args) => el.RaiseHold(args));
            });
        }

        /// <summary>Clicks an app bar button or menu item (or any other clickable item) when it is enabled.</summary>
        public static void Click(object appBarButtonOrMenuItem)
        {
            var clickable = appBarButtonOrMenuItem as IClickable;
            if (clickable == null) throw new ArgumentException("Nothing to click on a " + appBarButtonOrMenuItem.GetType().Name + ".");
            Run(clickable.PerformClick);
        }

        /// <summary>Focuses the text box and sets its text (raising TextChanged).</summary>
        public static void Type(TextBox box, string text)
        {
            Run(() =>
            {
                if (!CanHit(box)) return;
                box.Focus();
                box.Text = text;
            });
        }

        /// <summary>
        /// The app goes to the background for a task's screen (another phone app) and resumes on the same page, as a
        /// dormant app does: the page is left, Deactivated; the outside work; Activated, the task's result, the page again.
        /// </summary>
        internal static void Away(Action outside, Action result)
        {
            var service = PhoneApplicationService.Current;
            Frame.Away(() =>
            {
                if (service != null) Application.Guard(service.RaiseDeactivated);
                outside();
                if (service != null) Application.Guard(service.RaiseActivated);
                Application.Guard(result);
            });
        }

        /// <summary>A date or time chosen on the picker's own page (its done button sets Value).</summary>
        public static void Pick(DateTimePickerBase picker, DateTime value)
        {
            Run(() => { if (CanHit(picker)) picker.Value = value; });
        }

        /// <summary>Ends the run: queued work is dropped and posts are refused (Application.Terminate, crash, close).</summary>
        internal static void End()
        {
            IsRunning = false;
            Dispatcher.Current.Reset(true);
        }

        private static void Close(bool deactivate)
        {
            var service = PhoneApplicationService.Current;
            // leaving the app navigates the page away first, as on the phone
            var page = Page;
            if (page != null) Application.Guard(() => page.RaiseNavigatedFrom(new System.Windows.Navigation.NavigationEventArgs(null,
                new Uri("app://external/"), deactivate ? System.Windows.Navigation.NavigationMode.New : System.Windows.Navigation.NavigationMode.Back)));
            if (service != null)
            {
                if (deactivate) Application.Guard(service.RaiseDeactivated);
                if (IsRunning) Application.Guard(service.RaiseClosing);
            }
            End();
        }

        private static void Run(Action action)
        {
            if (!IsRunning) throw new InvalidOperationException("The app is not running.");
            Application.Guard(action);
            Pump();
        }

        /// <summary>Input reaches an element only when it and its parents are shown, hit-testable and enabled.</summary>
        private static bool CanHit(UIElement e)
        {
            for (var el = e; el != null; el = el.LogicalParent as UIElement)
            {
                if (el.Visibility != Visibility.Visible || !el.IsHitTestVisible) return false;
                var control = el as Control;
                if (control != null && !control.IsEnabled) return false;
            }
            return true;
        }

        private static void Route(UIElement source, Action<UIElement, GestureEventArgs> raise)
        {
            var args = new GestureEventArgs { OriginalSource = source };
            for (var el = source; el != null && !args.Handled; el = el.LogicalParent as UIElement) raise(el, args);
        }
    }
}
