/*
 * WinHLLAPI session for RUMBA that starts a host session by running the RUMBA profile named by the
 * adapter's SessionName before the base connect. Disconnecting sends the delete-profile request.
 * The session window handle is fetched on demand with a vendor query that returns the handle as
 * bytes. A static counter, shared by all instances, rises on connect and falls on every
 * disconnect. WinHLLAPI access is serialized only if the adapter asks for it.
 */
using System;
using System.Text;
using System.Threading;

using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Host.WinHllapi;

using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Text.Host.NetManage.RUMBA.WinHllapi {
  public class RUMBAWinHllapiSession : WinHllapiSession {
    // This count is necessary due to the RUMBA
    // WinHLLAPI implementation calling a STA
    private static int mOpenSessions = 0;

    private string mSessionName;

    #region WinHLLAPI enum & consts

    // WHLLAPI Option Codes
    private const int WD_RUN_PROFILE = 1000;

    private const int WD_GET_SESSION_HWND = 1002;

    private const int WD_DELETE_PROFILE = 39;

    #endregion WinHLLAPI enum & consts

    #region API Windows Display Consts

    private const int SW_HIDE = 0;

    private const int SW_SHOWNORMAL = 1;

    private const int SW_SHOWMINIMIZED = 2;

    private const int SW_SHOWMAXIMIZED = 3;

    private const int SW_SHOWNOACTIVATE = 4;

    private const int SW_SHOW = 5;

    private const int SW_MINIMIZE = 6;

    private const int SW_SHOWMINNOACTIVE = 7;

    private const int SW_SHOWNA = 8;

    private const int SW_RESTORE = 9;

    public virtual string SessionName {
      get {
        return mSessionName;
      }
    }

    public override nint Hwnd {
      get {
        return GetSessionHwnd();
      }
    }

    #endregion API Windows Display Consts

    public RUMBAWinHllapiSession(RUMBAWinHllapiAdapter adapter)
      : base((char)adapter.SessionID, adapter) {
      // The session name and the serialization flag are copied at construction, so later changes
      // on the adapter do not reach this session.
      mSessionName = adapter.SessionName;

      // Only serialize if explicitly set
      mSerializeWinhllapiAccess = adapter.SerializeWinhllapiAccess;
    }

    /// <summary>
    /// Order matters: startup and the profile run come before the base connect, and a failed
    /// profile run throws before the counter is raised.
    /// </summary>
    public override void InternalConnect() {
      Startup(true);
      RunProfile();

      // Increment Session Count
      Interlocked.Increment(ref mOpenSessions);

      base.InternalConnect();
    }

    /// <summary>
    /// Any error from the base disconnect is swallowed, and the counter is still decremented in the
    /// finally block.
    /// </summary>
    public override void Disconnect() {
      try {
        base.Disconnect();
      }
      catch {
      }
      finally {
        InternalDisconnect();
      }
    }

    protected virtual void InternalDisconnect() {
      // Decrement Session Count
      Interlocked.Decrement(ref mOpenSessions);
    }

    /// <summary>
    /// Returns IntPtr.Zero when not connected, when the call throws, when the result code is not 0,
    /// or when the assembled handle is 0.
    /// </summary>
    protected nint GetSessionHwnd() {
      var hwnd = IntPtr.Zero;

      try {
        // Check if we're connected.
        if (!Connected) {
          return IntPtr.Zero;
        }

        var operation = (short)WD_GET_SESSION_HWND;
        var length = (short)4;
        var result = (short)0;
        // A four-char buffer of zeros receives the handle.
        var returnValue = new StringBuilder(new string((char)0, 4));
        var value = WinHLLAPI_S(ref operation, returnValue, ref length, ref result);

        // Check to make sure there is no error
        switch (result) {
          case 1: // invalid session id
            break;

          case 0:
            var handleValue = 0;

            for (var i = 0; i < value.Length; i++) {
              // Each element is weighted by 256 to the power of its index, least significant
              // first; elements 0x34, 0x12, 0, 0 give 0x1234.
              handleValue += (value[i] * Convert.ToInt32(Math.Pow(256, i)));
            }

            if (handleValue != 0) {
              hwnd = new IntPtr(handleValue);
            }

            break;

          default:
            break;
        }
      }
      catch {
        return IntPtr.Zero;
      }

      return hwnd;
    }

    /// <summary>
    /// Requires a connected session; only result 0 marks the session disconnected, and every other
    /// code throws with its own message.
    /// </summary>
    protected override void DisconnectPresentationSpace() {
      // Check if we're connected.
      if (!Connected) {
        throw new BaseApplicationException("Session is not connected.");
      }

      // Initialize libary function parameters.
      var operation = (short)WD_DELETE_PROFILE;
      var length = (short)0;
      var returnValue = (short)0;

      // The session ID is passed in its string form, with a length of zero.
      WinHLLAPI(ref operation, SessionID.ToString(), ref length, ref returnValue);

      switch (returnValue) {
        case 1:
          throw new NativeException(returnValue,
                                    "Your Windows HLLAPI application is not currently connected to a Host session.");
        case 9:
          throw new NativeException(returnValue, "The disconnect failed due to a system error.");
        default:
          throw new NativeException(returnValue, "Unknown error.");
        case 0:
          SetConnected(false);
          break; // the sole good case

      }
    }

    /// <summary>
    /// Runs the RUMBA profile named by SessionName. Result 0 is the only success; 1 and 9 throw
    /// with specific messages, and any other code throws as unknown.
    /// </summary>
    protected virtual void RunProfile() {
      // Initialize libary function parameters.
      var operation = (short)WD_RUN_PROFILE;
      var length = (short)1;
      var returnValue = (short)0;
      var modelType = (short)-1;
      modelType = WinHLLAPI(ref operation, SessionName, ref length, ref returnValue);

      switch (returnValue) {
        case 1:
          throw new NativeException(returnValue,
                                    "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
        case 9:
          throw new NativeException(returnValue,
                                    "SystemError: Verify profile file name (include extension) and location of DLL");
        default:
          throw new NativeException(returnValue, "Unknown error.");
        case 0:
          break; // the sole good case

      }
    }
  }
}
