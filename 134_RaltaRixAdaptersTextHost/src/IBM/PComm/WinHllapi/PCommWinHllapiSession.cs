/*
 * A WinHLLAPI session for PComm that behaves like the base session, except that keystroke
 * interception is never started or stopped because both overrides are empty.
 */
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Diagnostics;

using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Text.Host.IBM.PComm.WinHllapi {
  /// <summary>
  /// Summary description for PCommWinHllapiSession.
  /// </summary>
  public class PCommWinHllapiSession : WinHllapiSession {
    public PCommWinHllapiSession(char sessionId, WinHllapiAdapter adapter)
      : base(sessionId, adapter) {
    }

    // PCOMM does not allow session termination key interception through WinHLLAPI
    protected override void StartKeystrokeInterceptAsync() {
    }

    /// <summary>
    /// Left empty to match the start override, so stopping has nothing to undo.
    /// </summary>
    protected override void StopKeystrokeIntercept() {
    }
  }
}
