// Stands in for AxInterop.MSTSCLib.dll: the Windows Forms host of the Remote Desktop client ActiveX control. The
// control is COM (mstscax.dll), which this machine does not have: the host keeps its settings, and connecting
// fails as it does where the control is not registered.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public IMsTscAxEvents_OnDisconnectedEvent(int discReason) { this.discReason = discReason; }
        public int discReason;
    }

    public class IMsTscAxEvents_OnLogonErrorEvent
    {
        public IMsTscAxEvents_OnLogonErrorEvent(int lError) { this.lError = lError; }
        public int lError;
    }

    public class IMsTscAxEvents_OnFatalErrorEvent
    {
        public IMsTscAxEvents_OnFatalErrorEvent(int errorCode) { this.errorCode = errorCode; }
        public int errorCode;
    }

    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);
    public delegate void IMsTscAxEvents_OnLogonErrorEventHandler(object sender, IMsTscAxEvents_OnLogonErrorEvent e);
    public delegate void IMsTscAxEvents_OnFatalErrorEventHandler(object sender, IMsTscAxEvents_OnFatalErrorEvent e);

    public class AxMsRdpClient9NotSafeForScripting : Control
    {
        private sealed class AdvancedSettings : IMsRdpClientAdvancedSettings8
        {
            public string ClearTextPassword { private get; set; }
            public bool EnableCredSspSupport { get; set; }
        }

        public AxMsRdpClient9NotSafeForScripting()
        {
            AdvancedSettings9 = new AdvancedSettings();
        }

        public event EventHandler OnLoginComplete;
        public event EventHandler OnAuthenticationWarningDisplayed;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        public event IMsTscAxEvents_OnLogonErrorEventHandler OnLogonError;
        public event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError;

        public string Server { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public IMsRdpClientAdvancedSettings8 AdvancedSettings9 { get; }
        public int ExtendedDisconnectReason { get; private set; }
        public short Connected { get; private set; }

        public void Connect()
        {
            throw new COMException("Class not registered: the Remote Desktop client control (mstscax.dll) needs Windows COM.", unchecked((int)0x80040154));
        }

        public void Disconnect()
        {
            Connected = 0;
        }

        /// <summary>The text of a disconnect reason code.</summary>
        public string GetErrorDescription(uint disconnectReason, uint extendedDisconnectReason)
        {
            return $"Remote Desktop disconnect reason {disconnectReason} (extended reason {extendedDisconnectReason}).";
        }
    }
}
