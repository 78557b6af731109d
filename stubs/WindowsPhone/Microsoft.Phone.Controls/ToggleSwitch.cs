// Stand-in for the phone toolkit's ToggleSwitch and TiltEffect: a labelled switch whose IsChecked changes raise
// Checked/Unchecked, and the tilt feedback's hooks (no animation).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public class ToggleSwitch : ContentControl
    {
        private bool? _isChecked = false;

        public object Header { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public Brush SwitchForeground { get; set; }

        /// <summary>A change updates a two-way binding, then raises Checked or Unchecked.</summary>
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChangedForBinding("IsChecked");
                var h = value == true ? Checked : value == false ? Unchecked : Indeterminate;
                if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
        public event EventHandler<RoutedEventArgs> Indeterminate;
        public event EventHandler<RoutedEventArgs> Click;

        /// <summary>A tap flips the switch, then raises Click.</summary>
        internal override bool OnOwnTap()
        {
            IsChecked = _isChecked != true;
            var h = Click;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            return true;
        }
    }

    public static class TiltEffect
    {
        public static readonly DependencyProperty IsTiltEnabledProperty =
            DependencyProperty.RegisterAttached("IsTiltEnabled", typeof(bool), typeof(TiltEffect), null);

        public static bool GetIsTiltEnabled(DependencyObject source) { return (bool)source.GetValue(IsTiltEnabledProperty); }
        public static void SetIsTiltEnabled(DependencyObject source, bool value) { source.SetValue(IsTiltEnabledProperty, value); }

        /// <summary>The app's veto per item container (a ContentPresenter) before an item tilts; null lets all tilt.</summary>
        public static Func<object, bool> CanBeginTiltEffect { get; set; }
    }
}
