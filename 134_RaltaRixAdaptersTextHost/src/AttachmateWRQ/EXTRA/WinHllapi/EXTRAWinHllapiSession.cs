/*
 * Extends the WinHllapi session for EXTRA by pairing it with an EXTRACOMBase helper for the same
 * session id. The helper starts the EXTRA process before the WinHllapi connection and stops it
 * after disconnecting, supplies the window handles, and holds the Visible flag the adapter uses
 * when no handle exists.
 */
using System;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.Common;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.WinHllapi
{
    /// <summary>
    /// Provides an implementation of a EXTRA/WinHllapi wrapper that operates against all
    /// session types
    /// </summary>
    public class EXTRAWinHllapiSession : WinHllapiSession
    {
        private EXTRACOMBase mComSupport;

        #region Constructors
        /// <summary>
        /// Creates a new EXTRAWinHllapiSession
        /// </summary>
        /// <param name="sessionId">the host session id</param>
        /// <param name="adapter">the parent adapter</param>
        public EXTRAWinHllapiSession(HostSessionId sessionId, WinHllapiAdapter adapter)
            : base((char)sessionId, adapter)
        {
            // The helper gets the HostSessionId itself, while the base constructor receives it
            // cast to char.
            mComSupport = new EXTRACOMBase(sessionId);
        }
        #endregion

        #region Properties
        public override IntPtr Hwnd
        {
            get
            {
                // The COM helper's main window handle is tried first; when it is zero the base
                // WinHllapi lookup is called explicitly, bypassing this class's GetApplicationHwnd
                // override, which would ask the helper again.
                IntPtr windowHandle = this.mComSupport.GetProcessMainWindowHandle();
                if (windowHandle == IntPtr.Zero)
                    windowHandle = base.GetApplicationHwnd();
                return windowHandle;
            }
        }

        /// <summary>
        /// gets/sets Visbility state of the host session and calls more specific 
        /// Show and Hide methods
        /// </summary>
        public bool Visible
        {
            get { return this.mComSupport.Visible; }
            set { this.mComSupport.Visible = value; }
        }
        #endregion

        #region Methods
        public override void InternalConnect()
        {
            mComSupport.StartExtraProcess();
            // The order is reversed in Disconnect: the base disconnects first, then the EXTRA
            // process is stopped.
            base.InternalConnect();
        }

        public override void Disconnect()
        {
            base.Disconnect();
            mComSupport.StopExtraProcess();
        }

        public override void Stop()
        {
            base.Stop();
            // The helper's invocation thread is stopped only after the base session has stopped.
            mComSupport.StopInvocationThread();
        }

        public override IntPtr GetApplicationHwnd()
        {
            return mComSupport.GetApplicationHwnd();
        }
        #endregion
    }
}
