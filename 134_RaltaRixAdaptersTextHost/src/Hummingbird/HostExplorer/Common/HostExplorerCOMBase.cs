/*
 * Owns the process-wide connection to the emulator's COM automation objects and the window
 * commands on the current host. InternalConnect resolves the application and host types once,
 * creates the application object if needed, starts the named session and fetches the current host.
 * InternalDisconnect lowers the session count and, when the last session closes, exits all
 * emulator sessions. Both run on the Synchronizer's thread, re-invoking themselves there when
 * called from elsewhere.
 */
namespace RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.Common
{
    public class HostExplorerCOMBase : RaltaRix.Adapters.Text.NativeClasses.NativeSession
    {
        #region Protected Fields

        /// <summary>
        /// Shared by all sessions in the process: raised once per InternalConnect and lowered once
        /// per InternalDisconnect. ExitAll runs only when it drops to 0.
        /// </summary>
        protected static int mOpenSessions;
        protected static System.Type mHostExApplicationType;
        protected static System.Type mHostExHostType;

        /// <summary>
        /// Per instance. InternalDisconnect sets it to null, which marks the session as
        /// disconnected for the COM session's calls and makes the next InternalConnect create a new
        /// application object.
        /// </summary>
        protected object mHostExApplicationInstance;
        protected object mHostExHostInstance;
        protected string mSessionName;


        #endregion

        #region Public Properties

        virtual public string SessionName
        {
            get { return mSessionName; }
        }

        #endregion

        #region Constructors

        public HostExplorerCOMBase(string sessionName,
                                       RaltaRix.Adapters.Text.Utilities.TextScreenDefinition screenDefinition,
                                       bool supportsAsyncNotfication)
            : base(screenDefinition, supportsAsyncNotfication)
        {
            mSessionName = sessionName;
        }

        /// <summary>
        /// Used by the WinHllapi session, which supplies only the name, so no screen definition
        /// reaches the base session.
        /// </summary>
        public HostExplorerCOMBase(string sessionName)
        {
            mSessionName = sessionName;
        }

        #endregion

        #region Public methods

        public override void InternalConnect()
        {
            if (Synchronizer.InvokeRequired)
            {
                // Runs the whole method again on the synchronizing thread and returns, so the
                // creation below happens only on that thread.
                Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(InternalConnect), null);
                return;
            }

            // 1) Find session CLSID
            if (mHostExApplicationType == null)
            {
                // If the ProgID is not registered, the type is null and connecting fails with the
                // message below. The host type is resolved alongside it by CLSID.
                mHostExApplicationType = global::System.Type.GetTypeFromProgID("HostExplorer");
                mHostExHostType = global::System.Type.GetTypeFromCLSID(new global::System.Guid("8F13DBC4-9BA8-11D3-8351-00104B63E709"));
                if (mHostExApplicationType == null)
                {
                    throw new global::System.Exception("Can't locate HostExplorer Application CLSID, Hummingbird HostExplorer may not be installed correctly");
                }
            }
            // 2)	Instantiate the HostExplorer Application, HostExplorer.Host and HostExplorerSession objects
            if (mHostExApplicationInstance == null)
            {
                mHostExApplicationInstance = global::System.Activator.CreateInstance(mHostExApplicationType);
                if (mHostExApplicationInstance == null)
                {
                    throw new global::System.Exception("Can't create instance of HostExplorer Application coclass");
                }
            }
            // 3) Start the session
            mHostExApplicationType.InvokeMember("StartSession", global::System.Reflection.BindingFlags.InvokeMethod, null, mHostExApplicationInstance, new object[] { SessionName });

            // 4) Get HostExplorer.Host instance
            mHostExHostInstance = mHostExApplicationType.InvokeMember("CurrentHost", global::System.Reflection.BindingFlags.GetProperty, null, mHostExApplicationInstance, null);

            // Interlocked keeps the shared count consistent across sessions.
            System.Threading.Interlocked.Increment(ref mOpenSessions);
        }

        public override void Disconnect()
        {
            try
            {
                // A failure in the base disconnect is caught, so the finally block still releases
                // this session's share of the count.
                base.Disconnect();
            }
            catch
            {
                //ignore...
            }
            finally
            {
                InternalDisconnect();
            }
        }



        internal void InternalDisconnect()
        {
            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(this.InternalDisconnect), null);
                return;
            }

            if (System.Threading.Interlocked.Decrement(ref mOpenSessions) == 0)
            {
                try
                {
                    // Errors from ExitAll are ignored, so the application instance is cleared
                    // regardless.
                    mHostExApplicationType.InvokeMember("ExitAll", global::System.Reflection.BindingFlags.InvokeMethod, null, mHostExApplicationInstance, null);
                }
                catch { }
            }

            mHostExApplicationInstance = null;
        }

        public override nint GetApplicationHwnd()
        {
            return global::System.IntPtr.Zero;
        }

        #endregion

        #region Internal methods

        internal void Focus()
        {
            mHostExHostType.InvokeMember("Activate", global::System.Reflection.BindingFlags.InvokeMethod, null, mHostExHostInstance, null);
        }

        internal void Maximize()
        {
            mHostExHostType.InvokeMember("Maximize", global::System.Reflection.BindingFlags.InvokeMethod, null, mHostExHostInstance, null);
        }

        internal void Restore()
        {
            mHostExHostType.InvokeMember("Restore", global::System.Reflection.BindingFlags.InvokeMethod, null, mHostExHostInstance, null);
            // following is a workaround for a known Hummingbird HostExplorer bug where a
            // session does not get restored from a minimized state.
            Minimize();
            mHostExHostType.InvokeMember("Restore", global::System.Reflection.BindingFlags.InvokeMethod, null, mHostExHostInstance, null);
        }

        internal void Minimize()
        {
            mHostExHostType.InvokeMember("Minimize", global::System.Reflection.BindingFlags.InvokeMethod, null, mHostExHostInstance, null);
        }

        internal void Show()
        {
            // Minimizing first means the window always comes back through the full Restore
            // sequence above.
            Minimize();
            Restore();
        }

        internal void Hide()
        {
            mHostExHostType.InvokeMember("Hide", global::System.Reflection.BindingFlags.InvokeMethod, null, mHostExHostInstance, null);
        }

        #endregion
    }

}
