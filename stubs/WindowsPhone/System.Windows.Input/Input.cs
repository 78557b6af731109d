// Stand-in for System.Windows.Input's gesture and mouse event arguments that the host's taps, holds and moves carry.
namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Point GetPosition(UIElement relativeTo) { return new Point(0, 0); }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        public Point GetPosition(UIElement relativeTo) { return new Point(0, 0); }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
}
