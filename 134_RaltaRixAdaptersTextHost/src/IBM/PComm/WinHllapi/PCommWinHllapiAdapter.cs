/*
 * Creates PComm WinHLLAPI sessions, passing the adapter's session ID as a char and copying the
 * adapter's host-window visibility setting onto each new session.
 */
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.NativeInterfaces;

namespace RaltaRix.Adapters.Text.Host.IBM.PComm.WinHllapi {
  public class PCommWinHllapiAdapter : WinHllapiAdapter {
    protected override NativeSession CreateSession() {
      WinHllapiSession session = new PCommWinHllapiSession((char)SessionID, this);
      session.ShowWinhllapiHostWindow = ShowWinhllapiHostWindow;
      return session;
    }
  }
}
