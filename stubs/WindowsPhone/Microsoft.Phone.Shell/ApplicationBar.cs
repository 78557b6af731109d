// Stand-in for Microsoft.Phone.Shell's application bar (buttons and menu items in order, Click when enabled)
// and SystemTray's attached settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// The phone rejects a fifth entry in Buttons with InvalidOperationException; these plain
    /// ArrayLists take any number and any kind of item.
    /// </summary>
    public enum ApplicationBarMode { Default = 0, Minimized = 1 }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        double Opacity { get; set; }
        Color BackgroundColor { get; set; }
        Color ForegroundColor { get; set; }
        ApplicationBarMode Mode { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        private readonly ArrayList _buttons = new ArrayList();
        private readonly ArrayList _menuItems = new ArrayList();

        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1.0;
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public IList Buttons { get { return _buttons; } }
        public IList MenuItems { get { return _menuItems; } }
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem, PhoneStandIn.IClickable
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }

        public bool IsEnabled { get; set; } = true;
        public string Text { get; set; }
        public event EventHandler Click;

        /// <summary>
        /// PerformClick has no counterpart on the phone's ApplicationBarMenuItem. It raises Click
        /// only while IsEnabled is true.
        /// </summary>
        public void PerformClick()
        {
            var h = Click;
            if (IsEnabled && h != null) h(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(SystemTray), new PropertyMetadata(1.0));
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.RegisterAttached("BackgroundColor", typeof(Color), typeof(SystemTray), null);
        public static readonly DependencyProperty ForegroundColorProperty =
            DependencyProperty.RegisterAttached("ForegroundColor", typeof(Color), typeof(SystemTray), null);

        public static bool GetIsVisible(DependencyObject element) { return (bool)element.GetValue(IsVisibleProperty); }
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue(IsVisibleProperty, isVisible); }
        public static double GetOpacity(DependencyObject element) { return (double)element.GetValue(OpacityProperty); }
        public static void SetOpacity(DependencyObject element, double opacity) { element.SetValue(OpacityProperty, opacity); }
        public static Color GetBackgroundColor(DependencyObject element) { return (Color)element.GetValue(BackgroundColorProperty); }
        public static void SetBackgroundColor(DependencyObject element, Color color) { element.SetValue(BackgroundColorProperty, color); }
        public static Color GetForegroundColor(DependencyObject element) { return (Color)element.GetValue(ForegroundColorProperty); }
        public static void SetForegroundColor(DependencyObject element, Color color) { element.SetValue(ForegroundColorProperty, color); }
    }
}
