// Stand-in for System.Windows.Controls.Primitives.Popup: shown above the page while IsOpen, in the tree or not
// (the host lists open popups).
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows.Controls.Primitives
{
    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        internal static readonly List<Popup> Open = new List<Popup>();

        private UIElement _child;
        private bool _isOpen;

        public UIElement Child
        {
            get { return _child; }
            set { SetLogicalChild(ref _child, value); }
        }

        /// <summary>
        /// Plain properties here, not dependency properties as in Silverlight, and nothing reads
        /// them, since nothing is drawn.
        /// </summary>
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }

        /// <summary>Opening shows the child (Loaded) and raises Opened; closing hides it and raises Closed.</summary>
        public bool IsOpen
        {
            // IsOpen is a dependency property in Silverlight but a plain property here.
            get { return _isOpen; }
            set
            {
                if (_isOpen == value) return;
                var child = _child as FrameworkElement;
                if (value)
                {
                    _isOpen = true;
                    Open.Add(this);
                    if (LogicalParent == null) RaiseLoaded();
                    else if (IsLoaded && child != null) child.RaiseLoaded();
                    var h = Opened;
                    if (h != null) h(this, EventArgs.Empty);
                }
                else
                {
                    if (child != null) child.RaiseUnloaded();
                    _isOpen = false;
                    Open.Remove(this);
                    if (LogicalParent == null) IsLoaded = false;
                    var h = Closed;
                    if (h != null) h(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler Opened;
        public event EventHandler Closed;

        protected internal override IEnumerable<UIElement> VisualChildren()
        {
            if (_isOpen && _child != null) yield return _child;
        }
    }
}
