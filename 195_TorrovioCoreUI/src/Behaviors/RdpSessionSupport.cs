using System.Windows;
using Torrovio.Core.Shared.Services;

namespace Torrovio.Core.UI.Behaviors
{
    /// <summary>
    /// Attached property that registers an <see cref="IRdpSessionAwareControl"/> with the session monitor, so the
    /// control learns (RdpRemoteDisconnect) when the remote desktop session is disconnected and its Unloaded
    /// event comes from the disconnect rather than from the control being closed.
    /// </summary>
    public static class RdpSessionSupport
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(RdpSessionSupport), new PropertyMetadata(false, OnEnabledChanged));

        private static IRdpSessionMonitor sMonitor;

        /// <summary>
        /// The monitor the controls are registered with; made on first use, following the system's session switches.
        /// </summary>
        public static IRdpSessionMonitor Monitor
        {
            get => sMonitor ?? (sMonitor = new RdpSessionMonitor(new SystemSessionProvider()));
            set => sMonitor = value;
        }

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is IRdpSessionAwareControl control))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                Monitor.RegisterControl(control);
            }
            else
            {
                Monitor.UnregisterControl(control);
            }
        }
    }
}
