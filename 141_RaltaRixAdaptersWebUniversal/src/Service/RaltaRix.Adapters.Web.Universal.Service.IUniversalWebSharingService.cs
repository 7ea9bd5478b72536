/*
 * Sets the contract between the adapter and the browser-side messaging host. An implementation
 * exposes the host window handle, a Connected flag, a wait wrapper and the connect and disconnect
 * events. Messages of interest go to every handler added through RegisterHandler until
 * UnregisterHandler removes it. SafeStartCheck checks the connection to the main service and tries
 * to start that service when it is not running. NotifyUWAStopping sends its notifications only
 * while connected. MonitorAllBrowserStopped watches processes until the service disconnects or ten
 * minutes pass from the first start, counted over calls to it.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Web.Universal.Common;

namespace RaltaRix.Adapters.Web.Universal.Service
{
    /// <summary>
    ///     Class for setting up the message host and communicating with the real universal
    ///     adapters
    /// </summary>
    public interface IUniversalWebSharingService
    {
        /// <summary>
        /// The main message handler window for the universal web adapter
        /// </summary>
        IntPtr MessagingHostHwnd { get; }

        /// <summary>
        /// Wait wrapper for the event that indicates the service is fully configured and ready for connections.
        /// </summary>
        IWaitHandleWrapper MessagingHostConnectedEventWrapper { get; }

        /// <summary>
        /// The app name that this service is attached to, set via the --user-data-dir switch
        /// passed to the service process.
        /// </summary>
        string InfixName { get; }

        /// <summary>
        /// Registers a window message handler
        /// </summary>
        /// <param name="handler"></param>
        void RegisterHandler(IUniversalWebSharingHandler handler);

        /// <summary>
        /// Unregisters a window message handler
        /// </summary>
        /// <param name="handler"></param>
        void UnregisterHandler(IUniversalWebSharingHandler handler);


        /// <summary>
        /// Gets a list off all running browser windows - which have extensions loaded that
        /// will hook into the universal windows.
        /// Gets this via a service call
        /// </summary>
        /// <returns>a list off all running browser windows - which have extensions loaded that
        /// will hook into the universal windows</returns>
        List<RaltaRix.Adapters.Virtual.VirtualInterop.VirtualControlCreatedMessage> GetCurrentRunningDocuments();

        /// <summary>
        /// Gets whether or not we are connected to the message 
        /// host window
        /// </summary>
        bool Connected { get; }


        /// <summary>
        /// Event raised when the browser (adapter proxy) has connected to the 
        /// service (adapter)
        /// </summary>
        event EventHandler MessagingHostConnected;

        /// <summary>
        /// Event raised when the browser (adapter proxy) has disconnected from the 
        /// service (adapter)
        /// </summary>
        event EventHandler MessagingHostDisconnected;

        /// <summary>
        /// Sends notifications (if we are connected) that UWA is stopping
        /// </summary>
        void NotifyUWAStopping();

        /// <summary>
        /// Verifies that we are connected to the main service and attempts to start it if it is not started already
        /// </summary>
        void SafeStartCheck();

        /// <summary>
        /// Set the delay UWA allows before disconnecting
        /// </summary>
        /// <param name="disconnectTimeout"></param>
        /// <param name="setMany"></param>
        void SetConnectionDelay(int disconnectTimeout, bool setMany = false);

        /// <summary>
        /// Hands a new AdapterInfoProperties set to the service. This is the same type each
        /// registered handler exposes as its read-only AdapterInfoProps. Nothing is returned, so
        /// callers get no result saying whether the update reached a connected host.
        /// </summary>
        void UpdateAdapterInfo(AdapterInfoProperties adapterInfo);

        /// <summary>
        /// Start monitoring the global processes to determine when all browser windows are closed
        /// </summary>
        /// <remarks>
        /// Monitoring is terminated when service disconnects or after 10 minutes from first 
        /// monitoring start, measured in Start calls to this method.  Useful after error conditions
        /// but no cleanup method is called.
        /// </remarks>
        void MonitorAllBrowserStopped();

    }
}
