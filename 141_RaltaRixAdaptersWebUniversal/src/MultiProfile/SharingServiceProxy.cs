/*
 * Stands in for a UniversalWebSharingService that may not exist yet, so callers can subscribe and
 * register before BrowserConnectionManager pairs the proxy with a real service. Subscriptions and
 * the handler are kept in fields. PairToSharingService forwards them to the service and points the
 * connected-event wrapper at the service's wait handle, and InternalCleanup undoes this on
 * unregister or when all browsers stop. With no service set, the forwarding members return
 * defaults: zero window handle, null name, not connected and an empty document list.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Service;

namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{
    /// <summary>
    /// Wraps all communication with the SharingService. This proxy wraps two types of communication:
    /// a) In Studio, the application domain owns this SharingService, and the launcher for the browser
    /// talks to the SharingService directly. b) In the Runtime, a separate executable owns the SharingService,
    /// and so the SharingService needs to talk to the executable via a proxy.
    /// </summary>
    public class SharingServiceProxy : IUniversalWebSharingService
    {
        public bool IsPairedToSharingService { get; private set; }
        public bool IsRegistered
        {
            get
            {
                // Registration depends only on the stored handler, not on whether a service is
                // paired.
                return mRegisteredHandler != null;
            }
        }

        #region IUniversalWebSharingService implementation

        public event EventHandler MessagingHostDisconnected
        {
            add
            {
                // Only one subscriber is kept per event; a second add throws instead of combining
                // handlers.
                if (mMessagingHostDisconnected != null)
                {
                    throw new ApplicationException("Unable to subscribe to MessagingHostDisconnected. Handler already exists.");
                }
                // When already paired, the handler is attached now; otherwise it is stored and
                // attached later in PairToSharingService.
                if (this.IsPairedToSharingService)
                {
                    this.UwaSharingService.MessagingHostDisconnected += value;
                }
                mMessagingHostDisconnected = value;
            }
            remove
            {
                // The value passed to remove is ignored; the stored handler is detached from the
                // service and then cleared.
                RemoveMessagingHostDisconnectedEvent();
                mMessagingHostDisconnected = null;
            }
        }

        public event EventHandler MessagingHostConnected
        {
            add
            {
                if (mMessagingHostConnected != null)
                {
                    throw new ApplicationException("Unable to subscribe to MessagingHostConnected. Handler already exists.");
                }
                if (this.IsPairedToSharingService)
                {
                    this.UwaSharingService.MessagingHostConnected += value;
                }
                mMessagingHostConnected = value;
            }
            remove
            {
                RemoveMessagingHostConnectedEvent();
                mMessagingHostConnected = null;
            }
        }

        public IntPtr MessagingHostHwnd
        {
            get { return this.UwaSharingService?.MessagingHostHwnd ?? IntPtr.Zero; }
        }

        public IWaitHandleWrapper MessagingHostConnectedEventWrapper
        {
            get
            {
                // Created lazily with no wrapped handle, so callers get one stable object before
                // pairing; PairToSharingService fills in the handle and InternalCleanup clears it.
                if (mConnectedEventWrapper == null)
                {
                    mConnectedEventWrapper = new WaitHandleWrapper(null);
                }
                return mConnectedEventWrapper;
            }
        }

        public string InfixName
        {
            get { return this.UwaSharingService?.InfixName; }
        }

        public bool Connected
        {
            get { return this.UwaSharingService?.Connected ?? false; }
        }

        public List<Virtual.VirtualInterop.VirtualControlCreatedMessage> GetCurrentRunningDocuments()
        {
            // A new list is returned each time, so callers never hold the service's own
            // collection; it stays empty when no service is set.
            var toReturn = new List<Virtual.VirtualInterop.VirtualControlCreatedMessage>();
            if (this.UwaSharingService != null)
            {
                toReturn.AddRange(this.UwaSharingService.GetCurrentRunningDocuments());
            }
            return toReturn;
        }

#pragma warning disable CA1822 // Mark members as static
        public void NotifyUWAStopping()
        {
            this.UwaSharingService?.NotifyUWAStopping();
        }
#pragma warning restore CA1822 // Mark members as static

        public void RegisterHandler(IUniversalWebSharingHandler handler)
        {
            mRegisteredHandler = handler;
            // The cast gives null for handlers that are not UniversalWebAdapter, and the manager
            // is then notified with that null.
            this.mConnectionManager.OnAdapterRegistered(this, handler as UniversalWebAdapter);
        }

        public void UnregisterHandler(IUniversalWebSharingHandler handler)
        {
            mRegisteredHandler = null;
            // Cleanup receives the handler passed in, since the stored one was cleared on the
            // previous line.
            this.InternalCleanup(handler);
            mConnectionManager.OnAdapterUnregistered();
        }

        public void SafeStartCheck()
        {
            // Passes the current service, which is null before any pairing.
            mConnectionManager.PerformSafeStartCheck(UwaSharingService);
        }

#pragma warning disable CA1822 // Mark members as static
        public void SetConnectionDelay(int disconnectTimeout, bool setMany = false)
        {
            ConnectionDelayInfo.SetConnectionDelay(disconnectTimeout, setMany, false);
        }
#pragma warning restore CA1822 // Mark members as static

        public void UpdateAdapterInfo(AdapterInfoProperties adapterInfo)
        {
            this.UwaSharingService?.UpdateAdapterInfo(adapterInfo);
        }

        public void MonitorAllBrowserStopped()
        {
            // Nothing is done for a legacy service; otherwise the proxy unpairs and asks the
            // manager to pair it again with the same handler.
            if (UwaSharingService?.IsLegacyService == true)
                return;

            InternalCleanup(mRegisteredHandler);
            mConnectionManager.TryMatchProxyToSharingServices(this, mRegisteredHandler as UniversalWebAdapter);
        }

        #endregion

        /// <summary>
        /// Pairs to the new SharingService. Ensures that all state in the current proxy are transferred properly.
        /// </summary>
        /// <param name="sharingService"></param>
        public void PairToSharingService(UniversalWebSharingService sharingService)
        {
            // Marked as paired first so event adds made from here on go straight to the service.
            this.IsPairedToSharingService = true;
            this.UwaSharingService = sharingService;
            if (mMessagingHostConnected != null)
            {
                this.UwaSharingService.MessagingHostConnected += mMessagingHostConnected;
                if (this.UwaSharingService.Connected)
                {
                    // Raised right away when the service is already connected, since the
                    // subscriber would otherwise miss a connect that happened before pairing.
                    mMessagingHostConnected?.Invoke(this, EventArgs.Empty);
                }
            }
            if (mMessagingHostDisconnected != null)
            {
                this.UwaSharingService.MessagingHostDisconnected += mMessagingHostDisconnected;
            }

            // The stored handler, possibly null, is handed to the new service so a registration
            // made before pairing takes effect.
            this.UwaSharingService.RegisterHandler(this.mRegisteredHandler);

            ((WaitHandleWrapper)this.MessagingHostConnectedEventWrapper).SetWrappedWaitHandle(this.UwaSharingService.MessagingHostConnectedEvent);
        }

        private UniversalWebSharingService UwaSharingService { get; set; }
        private EventHandler mMessagingHostDisconnected;

        private EventHandler mMessagingHostConnected;

        private IUniversalWebSharingHandler mRegisteredHandler;

        private WaitHandleWrapper mConnectedEventWrapper;

        private readonly BrowserConnectionManager mConnectionManager;

        public SharingServiceProxy(BrowserConnectionManager connectionManager)
        {
            this.mConnectionManager = connectionManager;
        }

        private void RemoveMessagingHostDisconnectedEvent()
        {
            if (this.UwaSharingService != null && mMessagingHostDisconnected != null)
            {
                this.UwaSharingService.MessagingHostDisconnected -= this.mMessagingHostDisconnected;
            }
        }

        private void RemoveMessagingHostConnectedEvent()
        {
            if (this.UwaSharingService != null && mMessagingHostConnected != null)
            {
                this.UwaSharingService.MessagingHostConnected -= this.mMessagingHostConnected;
            }
        }

        private void InternalCleanup(IUniversalWebSharingHandler handler)
        {
            // The service reference stays set, so MessagingHostHwnd, InfixName and Connected keep
            // reading from it after unpairing; only the pairing flag, the event links, the handler
            // registration and the wrapped handle are undone.
            this.IsPairedToSharingService = false;

            this.RemoveMessagingHostDisconnectedEvent();
            this.RemoveMessagingHostConnectedEvent();
            this.UwaSharingService?.UnregisterHandler(handler);
            this.mConnectedEventWrapper?.ResetWrappedWaitHandle();
        }
    }
}
