// Stand-in for the System.Windows.Controls buttons: a tap clicks (ButtonBase), toggles (ToggleButton, CheckBox:
// Checked/Unchecked on every change, two-way IsChecked) or navigates (HyperlinkButton.NavigateUri).
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls.Primitives
{
    public enum ClickMode { Release = 0, Press = 1, Hover = 2 }

    public abstract class ButtonBase : ContentControl, PhoneStandIn.IClickable
    {
        public ClickMode ClickMode { get; set; }

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            var h = Click;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
        }

        public void PerformClick()
        {
            if (IsEnabled) OnClick();
        }

        /// <summary>
        /// A tap clicks whatever ClickMode holds: Press and Hover act like Release, and ClickMode
        /// is never read.
        /// </summary>
        internal override bool OnOwnTap()
        {
            OnClick();
            return true;
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? _isChecked = false;

        public bool IsThreeState { get; set; }

        /// <summary>A change updates a two-way binding, then raises Checked, Unchecked or Indeterminate.</summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChangedForBinding("IsChecked");
                var args = new RoutedEventArgs { OriginalSource = this };
                var h = value == true ? Checked : value == false ? Unchecked : Indeterminate;
                if (h != null) h(this, args);
            }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        protected virtual void OnToggle()
        {
            IsChecked = _isChecked == true ? (IsThreeState ? (bool?)null : false) : _isChecked.HasValue;
        }

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }
    }
}

namespace System.Windows.Controls
{
    public class Button : ButtonBase { }

    public class CheckBox : ToggleButton { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        /// <summary>
        /// In Silverlight, TargetName chooses the frame to navigate. OnClick never reads it and
        /// always navigates the nearest page's NavigationService, or the root frame.
        /// </summary>
        public string TargetName { get; set; }

        /// <summary>Raises Click, then navigates the frame of the page holding it to NavigateUri.</summary>
        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri == null) return;
            for (DependencyObject e = this; e != null; e = (e as UIElement) == null ? null : ((UIElement)e).LogicalParent)
            {
                var page = e as Page;
                if (page != null && page.NavigationService != null)
                {
                    page.NavigationService.Navigate(NavigateUri);
                    return;
                }
            }
            var frame = Application.Current == null ? null : Application.Current.RootVisual as Frame;
            if (frame != null) frame.Navigate(NavigateUri);
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }
}

namespace System.Windows.Media
{
    public enum Stretch { None = 0, Fill = 1, Uniform = 2, UniformToFill = 3 }
}
