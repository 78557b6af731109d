// Stand-in for System.Windows.Threading.Dispatcher: the app's UI-thread queue. Work posted from any thread
// runs only when the host pumps it (PhoneStandIn.Phone.Pump).
using System.Collections.Generic;
using System.Reflection;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();

        private readonly Queue<Action> _queue = new Queue<Action>();
        private bool _closed;

        private Dispatcher() { }

        public bool CheckAccess() { return true; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            Post(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            Post(() =>
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
            });
            return new DispatcherOperation();
        }

        internal void Post(Action a)
        {
            lock (_queue) if (!_closed) _queue.Enqueue(a);
        }

        internal Action Next()
        {
            lock (_queue) return _queue.Count > 0 ? _queue.Dequeue() : null;
        }

        /// <summary>Drops queued work; a closed dispatcher accepts no more (the app has ended).</summary>
        internal void Reset(bool closed)
        {
            lock (_queue) { _queue.Clear(); _closed = closed; }
        }
    }

    public class DispatcherOperation { }
}
