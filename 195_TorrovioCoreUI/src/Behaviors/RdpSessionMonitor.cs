using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Torrovio.Core.Shared.Services;

namespace Torrovio.Core.UI.Behaviors
{
    /// <summary>
    /// Sets RdpRemoteDisconnect of the registered controls on a remote disconnect and clears it on a remote
    /// connect. Controls are held weakly, so a registered control that is gone does not stay alive.
    /// </summary>
    public class RdpSessionMonitor : IRdpSessionMonitor
    {
        private readonly ISystemSessionProvider mSessionProvider;
        private readonly List<WeakReference<IRdpSessionAwareControl>> mControls = new List<WeakReference<IRdpSessionAwareControl>>();
        private readonly object mLock = new object();

        public RdpSessionMonitor(ISystemSessionProvider sessionProvider)
        {
            mSessionProvider = sessionProvider ?? throw new ArgumentNullException(nameof(sessionProvider));
            mSessionProvider.SessionChanged += OnSessionChanged;
        }

        public int Count
        {
            get
            {
                lock (mLock)
                {
                    return Alive().Count();
                }
            }
        }

        public bool IsRegistered(IRdpSessionAwareControl control)
        {
            lock (mLock)
            {
                return Alive().Contains(control);
            }
        }

        public void RegisterControl(IRdpSessionAwareControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            lock (mLock)
            {
                mControls.RemoveAll(r => !r.TryGetTarget(out _));
                if (!Alive().Contains(control))
                {
                    mControls.Add(new WeakReference<IRdpSessionAwareControl>(control));
                }
            }
        }

        public void UnregisterControl(IRdpSessionAwareControl control)
        {
            lock (mLock)
            {
                mControls.RemoveAll(r => !r.TryGetTarget(out var target) || ReferenceEquals(target, control));
            }
        }

        public void Dispose()
        {
            mSessionProvider.SessionChanged -= OnSessionChanged;
            lock (mLock)
            {
                mControls.Clear();
            }
        }

        private IEnumerable<IRdpSessionAwareControl> Alive()
        {
            foreach (var reference in mControls)
            {
                if (reference.TryGetTarget(out var control))
                {
                    yield return control;
                }
            }
        }

        private void OnSessionChanged(object sender, SessionSwitchEventArgs e)
        {
            bool disconnected;
            if (e.Reason == SessionSwitchReason.RemoteDisconnect)
            {
                disconnected = true;
            }
            else if (e.Reason == SessionSwitchReason.RemoteConnect)
            {
                disconnected = false;
            }
            else
            {
                return;
            }

            List<IRdpSessionAwareControl> controls;
            lock (mLock)
            {
                controls = Alive().ToList();
            }

            foreach (var control in controls)
            {
                control.RdpRemoteDisconnect = disconnected;
            }
        }
    }
}
