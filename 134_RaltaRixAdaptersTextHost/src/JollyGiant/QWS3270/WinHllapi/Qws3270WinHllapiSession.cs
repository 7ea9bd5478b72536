/*
 * WinHLLAPI session for QWS3270 that takes its session ID from the adapter as a char and builds a
 * Qws3270WinHllapiScreen, so that field positions get shifted.
 */
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.JollyGiant.QWS3270.WinHllapi {
  /// <summary>
  /// Summary description for Qws3270WinHllapiSession.
  /// </summary>
  public class Qws3270WinHllapiSession : WinHllapiSession {
    public Qws3270WinHllapiSession(WinHllapiAdapter adapter)
      : base((char)adapter.SessionID, adapter) {
    }

    protected override NativeScreen CreateNativeScreen(NativeSession session) {
      return new Qws3270WinHllapiScreen(this);
    }
  }
}
