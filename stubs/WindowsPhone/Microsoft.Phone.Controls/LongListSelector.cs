// Stand-in for Microsoft.Phone.Controls.LongListSelector (Microsoft.Phone.dll): a list whose items, or with
// grouping its groups' headers and items, are realised through their templates; no scrolling or jump list runs.
// While not loaded (off a shown page) it draws nothing; once loaded it draws its current items.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace System.Windows.Controls.Primitives
{
    public enum ManipulationState { Idle = 0, Manipulating = 1, Animating = 2 }
}

namespace Microsoft.Phone.Controls
{
    public enum LongListSelectorLayoutMode { List = 0, Grid = 1 }

    public class LongListSelector : ItemsControl
    {
        private bool _isGroupingEnabled;
        private bool _hideEmptyGroups;
        private DataTemplate _groupHeaderTemplate;

        public LongListSelector() { Loaded += (s, e) => RealizeItems(); }

        /// <summary>With grouping, ItemsSource holds groups (each an enumerable of items) shown under GroupHeaderTemplate.</summary>
        public bool IsGroupingEnabled
        {
            get { return _isGroupingEnabled; }
            set { _isGroupingEnabled = value; RealizeItems(); }
        }

        public bool HideEmptyGroups
        {
            get { return _hideEmptyGroups; }
            set { _hideEmptyGroups = value; RealizeItems(); }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get { return _groupHeaderTemplate; }
            set { _groupHeaderTemplate = value; RealizeItems(); }
        }

        public Style JumpListStyle { get; set; }
        public LongListSelectorLayoutMode LayoutMode { get; set; }
        public Size GridCellSize { get; set; }

        /// <summary>Nothing scrolls here, so the list is always at rest.</summary>
        public ManipulationState ManipulationState { get { return ManipulationState.Idle; } }

        public event EventHandler ManipulationStateChanged;

        protected override bool OneContainerPerItem { get { return !_isGroupingEnabled; } }

        protected override void RealizeItems()
        {
            if (!IsLoaded)
            {
                ClearContainers();
                return;
            }
            if (!_isGroupingEnabled || ItemsSource == null)
            {
                base.RealizeItems();
                return;
            }
            ClearContainers();
            foreach (var group in ItemsSource.Cast<object>().ToList())
            {
                var items = (group as IEnumerable ?? new object[0]).Cast<object>().ToList();
                if (_hideEmptyGroups && items.Count == 0) continue;
                AddContainer(group, _groupHeaderTemplate);
                foreach (var item in items) AddContainer(item, ItemTemplate);
            }
        }
    }

    /// <summary>A jump-list tile's background: the accent colour for a group with items, else the chrome colour.</summary>
    public class JumpListItemBackgroundConverter : IValueConverter
    {
        public Brush Enabled { get; set; }
        public Brush Disabled { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return HasItems(value) ? Enabled ?? (Brush)PhoneStandIn.Theme.Resources["PhoneAccentBrush"]
                                   : Disabled ?? (Brush)PhoneStandIn.Theme.Resources["PhoneChromeBrush"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static bool HasItems(object group)
        {
            var items = group as IEnumerable;
            return items != null && items.Cast<object>().Any();
        }
    }

    /// <summary>A jump-list tile's text colour: the foreground for a group with items, else the disabled colour.</summary>
    public class JumpListItemForegroundConverter : IValueConverter
    {
        public Brush Enabled { get; set; }
        public Brush Disabled { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return JumpListItemBackgroundConverter.HasItems(value)
                ? Enabled ?? (Brush)PhoneStandIn.Theme.Resources["PhoneForegroundBrush"]
                : Disabled ?? (Brush)PhoneStandIn.Theme.Resources["PhoneDisabledBrush"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
