// Stand-in for Microsoft.Phone.Controls' page and frame (Microsoft.Phone.dll) and the toolkit's TransitionFrame:
// the back key, orientation, the app bar of a page and the frame's back stack.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34
    }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        private PageOrientation _orientation = PageOrientation.PortraitUp;

        /// <summary>Every page starts with an empty, visible app bar (the app's code fills it without checking for null).</summary>
        public IApplicationBar ApplicationBar { get; set; } = new ApplicationBar();

        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;

        public PageOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (_orientation == value) return;
                _orientation = value;
                if (IsLoaded) OnOrientationChanged(new OrientationChangedEventArgs(value));
            }
        }

        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        /// <summary>The hardware back key: raises BackKeyPress; setting Cancel keeps the page.</summary>
        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            var h = BackKeyPress;
            if (h != null) h(this, e);
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            var h = OrientationChanged;
            if (h != null) h(this, e);
        }

        internal void PressBack(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    public class PhoneApplicationFrame : Frame
    {
        /// <summary>The pages to go back to, newest first.</summary>
        public IEnumerable<JournalEntry> BackStack { get { return Journal; } }
    }

    public class TransitionFrame : PhoneApplicationFrame { }
}
