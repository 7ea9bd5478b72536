/*
 * WinHLLAPI adapter for QWS3270 that turns off extended functions, turns on fast field queries and
 * reports the standard WinHLLAPI API type. It creates a Qws3270 session on connect.
 */
using System.ComponentModel;

using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.JollyGiant.QWS3270.WinHllapi {
  /// <summary>
  /// Summary description for Qws3270WinHllapiAdapter.
  /// </summary>
  public class Qws3270WinHllapiAdapter : WinHllapiAdapter {
    public Qws3270WinHllapiAdapter() {
      mUseExtendedFunctions = false;
      FastFieldQuery = true;
    }

    protected override NativeSession CreateSession() {
      // CreateSession is called by NativeAdapter during it's Connect() processing

      // Cannot use extended functions on HLLAPI

      mUseExtendedFunctions = false;
      // The new session inherits the adapter's host-window visibility and is also stored in
      // mSession before being returned.
      var session = new Qws3270WinHllapiSession(this);
      session.ShowWinhllapiHostWindow = ShowWinhllapiHostWindow;
      mSession = session;
      return mSession;
    }

    [Browsable(false)]
    public override ApiType ApiType {
      get {
        return ApiType.StandardWinHllapi;
      }
    }
  }
}
