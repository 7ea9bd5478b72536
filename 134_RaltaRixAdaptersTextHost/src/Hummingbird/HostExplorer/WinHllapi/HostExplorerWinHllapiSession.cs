/*
 * Combines a WinHllapi session, which the base class drives using the adapter's session ID, with a
 * HostExplorerCOMBase. That helper starts the emulator session by name and supplies the window
 * handle and the window commands.
 */
namespace RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.WinHllapi
{
    public class HostExplorerWinHllapiSession : RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiSession
    {
        #region Private member vars

        private RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.Common.HostExplorerCOMBase mComSupport;

        #endregion

        #region Constructors

        public HostExplorerWinHllapiSession(string sessionName,
                                            RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiAdapter adapter)
            : base((char)adapter.SessionID,
                   adapter)
        {
            // Built with the name-only constructor and never given a screen definition; here it is
            // used only for connecting and window control.
            mComSupport = new RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.Common.HostExplorerCOMBase(sessionName);

            // disable async notifications until APIs are supported
            mStartHostNotificationWithAsyncProtocol = false;
        }
        #endregion

        #region Public Properties

        public override nint Hwnd
        {
            // The handle comes from the COM helper, not from the WinHllapi base.
            get { return mComSupport.Hwnd; }
        }

        #endregion

        #region Public Methods

        public override void InternalConnect()
        {
            // The COM connect runs first so the emulator session exists before the WinHllapi base
            // connects; Disconnect reverses this order.
            mComSupport.InternalConnect();
            base.InternalConnect();
        }

        public override void Disconnect()
        {
            base.Disconnect();
            mComSupport.InternalDisconnect();
        }

        public override nint GetApplicationHwnd()
        {
            return mComSupport.GetApplicationHwnd();
        }

        #endregion

        #region Internal base delegators

        internal void Focus()
        {
            mComSupport.Focus();
        }

        internal void Maximize()
        {
            mComSupport.Maximize();
        }

        internal void Restore()
        {
            mComSupport.Restore();
        }

        internal void Minimize()
        {
            mComSupport.Minimize();
        }

        internal void Show()
        {
            // Same order as the COM session's Show: minimize, then the multi-step Restore.
            Minimize();
            Restore();
        }

        internal void Hide()
        {
            mComSupport.Hide();
        }

        #endregion
    }
}
