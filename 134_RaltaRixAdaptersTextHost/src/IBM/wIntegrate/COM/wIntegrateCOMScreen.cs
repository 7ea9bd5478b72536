/*
 * Screen object for a wIntegrate COM session that forwards text reads, cursor reads, cursor moves
 * and text writes straight to the session's internal methods. Positions therefore keep the
 * session's 1-based linear convention.
 */
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.IBM.wIntegrate.COM {
  /// <summary>
  /// Summary description for wIntegrateCOMScreen.
  /// </summary>
  public class wIntegrateCOMScreen : NativeScreen {
    private wIntegrateCOMSession mPtSession;

    public wIntegrateCOMScreen(wIntegrateCOMSession session)
      : base(session) {
      mPtSession = session;
    }

    public override string GetScreenText() {
      return mPtSession.GetScreenText();
    }

    public override void SetCursorPosition(int position) {
      mPtSession.SetCursorPosition(position);
    }

    public override void CopyTextToScreen(int position, string text) {
      mPtSession.CopyTextToScreen(position, text);
    }

    public override int GetCursorPosition() {
      return mPtSession.GetCursorPosition();
    }
  }
}
