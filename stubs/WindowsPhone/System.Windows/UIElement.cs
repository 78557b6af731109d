// Stand-in for System.Windows.UIElement: visibility, hit-testing, the parent link and the input events
// the host delivers (Tap, Hold, DoubleTap, focus, mouse move). No layout or rendering.
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        internal DependencyObject LogicalParent;

        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public bool IsHitTestVisible { get; set; } = true;

        /// <summary>No layout runs here: the size is the one set on the element (the frame is a 480x800 phone screen).</summary>
        public Size RenderSize { get { return GetRenderSize(); } }

        internal virtual Size GetRenderSize() { return new Size(0, 0); }

        public void UpdateLayout() { OnUpdateLayout(); }

        internal virtual void OnUpdateLayout() { }

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        internal void RaiseTap(GestureEventArgs e) { var h = Tap; if (h != null) h(this, e); }
        internal void RaiseDoubleTap(GestureEventArgs e) { var h = DoubleTap; if (h != null) h(this, e); }
        internal void RaiseHold(GestureEventArgs e) { var h = Hold; if (h != null) h(this, e); }
        internal void RaiseGotFocus() { var h = GotFocus; if (h != null) h(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseLostFocus() { var h = LostFocus; if (h != null) h(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseMouseMove(MouseEventArgs e) { var h = MouseMove; if (h != null) h(this, e); }

        /// <summary>The element's own reaction to a tap (a button clicks, a toggle toggles); false when it has none.</summary>
        internal virtual bool OnOwnTap() { return false; }

        /// <summary>The children VisualTreeHelper walks: panel children, content, border child, item containers, ...</summary>
        protected internal virtual IEnumerable<UIElement> VisualChildren() { yield break; }
    }
}
