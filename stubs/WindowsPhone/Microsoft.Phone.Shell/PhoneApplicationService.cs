// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService: the app's lifetime events, raised by the host
// (PhoneStandIn.Phone) when the phone launches, deactivates or closes the app.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled = 0, Disabled = 1 }

    public sealed class LaunchingEventArgs : EventArgs { }

    public sealed class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }

    public sealed class DeactivatedEventArgs : EventArgs { }

    public sealed class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() { var h = Launching; if (h != null) h(this, new LaunchingEventArgs()); }
        /// <summary>
        /// IsApplicationInstancePreserved is always true here. On the phone it is false when the
        /// app was tombstoned and must restore itself from State.
        /// </summary>
        internal void RaiseActivated() { var h = Activated; if (h != null) h(this, new ActivatedEventArgs { IsApplicationInstancePreserved = true }); }
        internal void RaiseDeactivated() { var h = Deactivated; if (h != null) h(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { var h = Closing; if (h != null) h(this, new ClosingEventArgs()); }
    }
}
