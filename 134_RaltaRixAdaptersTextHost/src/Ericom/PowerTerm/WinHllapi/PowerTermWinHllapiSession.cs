/*
 * Combines a WinHllapi session with a PowerTermCOMBase helper. The helper launches and attaches to
 * the emulator and supplies the window handle and window commands, while the base class carries
 * the WinHllapi traffic. Connect starts the emulator before the WinHllapi connect, and disconnect
 * reverses that order.
 */
using System;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common;
using RaltaRix.Adapters.Text.NativeInterfaces;

namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.WinHllapi
{
    public class PowerTermWinHllapiSession : WinHllapiSession
    {
        private PowerTermCOMBase mComSupport;

        public override IntPtr Hwnd
        {
            get
            {
                return this.mComSupport.Hwnd;
            }
        }

        public PowerTermWinHllapiSession(string sessionName, string powerTermPath, int startupDelay, WinHllapiAdapter adapter)
            : base((char)adapter.SessionID, adapter)
        {
            this.mComSupport = new PowerTermCOMBase(sessionName, powerTermPath, startupDelay);
        }

        public override void InternalConnect()
        {
            // The emulator must be running and attached before the WinHllapi connect.
            this.mComSupport.InternalConnect();
            base.InternalConnect();
        }

        public override void Disconnect()
        {
            // The WinHllapi side is closed first, then the emulator is shut down.
            base.Disconnect();
            this.mComSupport.InternalDisconnect();
        }

        public override IntPtr GetApplicationHwnd()
        {
            return this.mComSupport.GetApplicationHwnd();
        }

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
            mComSupport.Show();
        }

        internal void Hide()
        {
            mComSupport.Hide();
        }
    }
}
