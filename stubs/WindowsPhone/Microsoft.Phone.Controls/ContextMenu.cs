// Stand-in for the phone toolkit's ContextMenu, MenuItem and ContextMenuService (with this app's own additions
// OwnerHoldHandler and OnHoldUIElement): holding the owner opens its menu above the page; an item's click
// closes the menu, then raises Click.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Microsoft.Phone.Controls
{
    public class ContextMenu : ItemsControl
    {
        public delegate void OnOwnerHoldDelegate(object sender, GestureEventArgs e);

        private readonly Popup _popup = new Popup();
        private bool _isOpen;

        public ContextMenu() { _popup.Child = this; }

        /// <summary>Called when any menu's owner is held, before the menu opens; setting Handled keeps it closed.</summary>
        public static OnOwnerHoldDelegate OwnerHoldHandler { get; set; }

        /// <summary>The element the app last registered as held.</summary>
        public static UIElement OnHoldUIElement { get; set; }

        public DependencyObject Owner { get; internal set; }
        public bool IsZoomEnabled { get; set; } = true;
        public bool IsFadeEnabled { get; set; } = true;
        public double VerticalOffset { get; set; }

        /// <summary>Opening shows the menu above the page (an open popup) with the owner's DataContext.</summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen == value) return;
                _isOpen = value;
                var owner = Owner as FrameworkElement;
                if (value && owner != null) DataContext = owner.DataContext;
                _popup.IsOpen = value;
                var h = value ? Opened : Closed;
                if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        public void Close() { IsOpen = false; }

        internal void OnOwnerHold(object sender, GestureEventArgs e)
        {
            var handler = OwnerHoldHandler;
            if (handler != null) handler(sender, e);
            if (e.Handled || _isOpen) return;
            IsOpen = true;
            e.Handled = true;
        }
    }

    public class MenuItem : ItemsControl, PhoneStandIn.IClickable
    {
        public object Header { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>Closes the menu holding the item, then raises Click.</summary>
        protected virtual void OnClick()
        {
            var menu = Parent as ContextMenu;
            if (menu != null) menu.Close();
            var h = Click;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
        }

        public void PerformClick()
        {
            if (IsEnabled) OnClick();
        }

        internal override bool OnOwnTap()
        {
            OnClick();
            return true;
        }
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }

        /// <summary>Gives the element a menu that opens when the element is held.</summary>
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            var old = GetContextMenu(element);
            var owner = element as UIElement;
            if (old != null && owner != null) owner.Hold -= old.OnOwnerHold;
            element.SetValue(ContextMenuProperty, value);
            if (value == null) return;
            value.Owner = element;
            if (owner != null) owner.Hold += value.OnOwnerHold;
        }
    }
}
