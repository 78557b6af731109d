using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.SpamFilter.UI.Resources;
using Nokia.SpamFilter.UI.Utils;
using Nokia.SpamFilter.UI.Views;

namespace Nokia.SpamFilter.UI
{
    public partial class App : Application  
    {
       
        /// <summary>
        /// Constructor of the App class. Initializes the Silverlight app.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Stored app data is wiped every time the app goes to the background, so nothing
            // survives a tombstone or fast resume.
            try
            {
                AppData.Clear();
            }
            catch (Exception ex)
            {
                // The check is on the event args, not the exception; when it is null only the
                // inner exception fields get filled.
                if (e != null)
                {
                    ErrorPage.ExceptionMessage = ex.Message;
                    ErrorPage.ExceptionHRResult = ex.HResult.ToString();
                    ErrorPage.ExceptionDetails = ex.Source;
                    ErrorPage.ExceptionStack = ex.StackTrace;
                }
                // Inner fields are set only when an inner exception exists, so values from an
                // earlier failure can remain on ErrorPage.
                if (ex.InnerException != null)
                {
                    ErrorPage.ExceptionInnerMessage = ex.InnerException.Message;
                    ErrorPage.ExceptionInnerHRResult = ex.InnerException.HResult.ToString();
                    ErrorPage.ExceptionInnerDetails = ex.InnerException.Source;
                    ErrorPage.ExceptionInnerStack = ex.InnerException.StackTrace;
                }
                // ErrorPage reads its static fields when shown, so they have to be set before this
                // navigation.
                RootFrame.Navigate(new Uri(ViewPaths.ErrorPagePath, UriKind.Relative));
            }
        }

        // Code to execute when the application is closing
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Data is also wiped on close, so no launch ever starts with state from an earlier
            // session.
            try
            {
                AppData.Clear();
            }
            catch (Exception ex)
            {
                // Same rule as on deactivation: the args are checked, not the exception.
                if (e != null)
                {
                    ErrorPage.ExceptionMessage = ex.Message;
                    ErrorPage.ExceptionHRResult = ex.HResult.ToString();
                    ErrorPage.ExceptionDetails = ex.Source;
                    ErrorPage.ExceptionStack = ex.StackTrace;
                }
                if (ex.InnerException != null)
                {
                    ErrorPage.ExceptionInnerMessage = ex.InnerException.Message;
                    ErrorPage.ExceptionInnerHRResult = ex.InnerException.HResult.ToString();
                    ErrorPage.ExceptionInnerDetails = ex.InnerException.Source;
                    ErrorPage.ExceptionInnerStack = ex.InnerException.StackTrace;
                }
                RootFrame.Navigate(new Uri(ViewPaths.ErrorPagePath, UriKind.Relative));
            }
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Under a debugger, execution stops here before the error page is shown.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }

            // Marking the failure handled keeps the frame from raising it as an unhandled
            // exception; the error page shows no details because ErrorPage fields are not set on
            // this path.
            e.Handled = true;
            RootFrame.Navigate(new Uri(ViewPaths.ErrorPagePath, UriKind.Relative));
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
            // Left unhandled, so the phone ends the app instead of running on in an unknown state.
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against a second call building another frame and attaching the handlers
            // twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // The frame language comes from the resource language, so bindings format text for the
            // shipped resources rather than the device culture.
            RootFrame.Language = XmlLanguage.GetLanguage(Nokia.SpamFilter.UI.Resources.Resources.ResourceLanguage);
            // RootVisual is only assigned after the first navigation, keeping the splash screen up
            // until a page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            // Incoming URIs are rewritten by SpamFilterUriMapper before the frame resolves them.
            RootFrame.UriMapper = new SpamFilterUriMapper();


            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Flow direction is set once at startup; later culture changes do not flip layout.
            RootFrame.FlowDirection = new FlowDirectionHelper().FlowDirection;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        /// <summary>
        /// Set only during initialization; null until InitializePhoneApplication has run.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }
    }
}
