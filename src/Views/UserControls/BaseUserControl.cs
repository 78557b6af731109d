/*
 * Gives user controls access to the page that hosts them: RootPage walks up the Parent chain to
 * the nearest BasePhoneApplicationPage. PageApplicationBar reads and writes that page's
 * application bar, returning null or doing nothing when no page is found. IsLightTheme reports
 * whether the phone background resource is opaque white.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Nokia.SpamFilter.UI.Views.UserControls
{
    /// <summary>
    /// Personalize the current control. Have read write property: current page
    /// </summary>
    public class BaseUserControl : UserControl
    {
        private BasePhoneApplicationPage _rootPage;

        public BasePhoneApplicationPage RootPage
        {
            get
            {
                // Only a found page is cached. A lookup made before the control joins the visual
                // tree returns null and is retried on the next access.
                if (_rootPage == null)
                {
                    FrameworkElement element = Parent as FrameworkElement;
                    while (element != null && !(element is BasePhoneApplicationPage))
                    {
                        element = element.Parent as FrameworkElement;
                    }
                    _rootPage = element as BasePhoneApplicationPage;
                }
                return _rootPage;
            }
        }

        public ApplicationBar PageApplicationBar
        {
            get
            {
                if (RootPage != null)
                {
                    return RootPage.ApplicationBar as ApplicationBar;
                }
                return null;
            }

            set
            {
                if (RootPage != null)
                {
                    RootPage.ApplicationBar = value;
                }
            }
        }

        public bool IsLightTheme
        {
            get
            {
                object color = Resources["PhoneBackgroundColor"];
                // Compares the resource's string form, so only exact opaque white "#FFFFFFFF"
                // counts as the light theme.
                if (color.ToString().Equals("#FFFFFFFF"))
                {
                    return true;
                }
                return false;
            }
        }
    }
}
