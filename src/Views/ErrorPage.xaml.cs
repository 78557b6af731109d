/*
 * Holds exception details in static properties, and on load shows a warning box and then
 * terminates the application.
 */
using Microsoft.Phone.Controls;
using Nokia.SpamFilter.UI.Resources;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class ErrorPage : PhoneApplicationPage
    {
        /// <summary>
        /// Static, so values assigned before navigating here are visible to whichever page instance
        /// is created.
        /// </summary>
        public static string ExceptionMessage
        {
            get;
            set;
        }

        public static string ExceptionHRResult
        {
            get;
            set;
        }

        public static string ExceptionDetails
        {
            get;
            set;
        }

        public static string ExceptionStack
        {
            get;
            set;
        }

        public static string ExceptionInnerMessage
        {
            get;
            set;
        }

        public static string ExceptionInnerHRResult
        {
            get;
            set;
        }

        public static string ExceptionInnerDetails
        {
            get;
            set;
        }

        public static string ExceptionInnerStack
        {
            get;
            set;
        }

        public ErrorPage()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.ErrorPageLoaded);
        }

        /// <summary>
        /// MessageBox.Show blocks until dismissed, so the app terminates only after the user
        /// acknowledges the warning.
        /// </summary>
        private void ErrorPageLoaded(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(Nokia.SpamFilter.UI.Resources.Resources.ErrorPage_Warning, Nokia.SpamFilter.UI.Resources.Resources.ErrorPage_PageTitle, MessageBoxButton.OK);
            Application.Current.Terminate();
        }
    }
}
