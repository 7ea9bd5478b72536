/*
 * Screen for QWS3270 WinHLLAPI sessions that reuses the base WinHLLAPI screen and changes only the
 * result of field searches.
 */
using RaltaRix.Adapters.Text.Host.WinHllapi;

namespace RaltaRix.Adapters.Text.Host.JollyGiant.QWS3270.WinHllapi {
  /// <summary>
  /// Summary description for Qws3270Screen.
  /// </summary>
  public class Qws3270WinHllapiScreen : WinHllapiScreen {
    public Qws3270WinHllapiScreen(WinHllapiSession session)
      : base(session) {
    }

    /// <summary>
    /// This method overrides the base definition of FindFieldPosition() because, HLLAPI's
    /// FindFieldPosition() function will return position as 0 based rather than the standard 
    /// 1 based for fields in the first column.
    /// i.e. it will position the caret at [rose:0] (rather than [rose:1]) if field was found
    /// at [row:0, column:0]
    /// </summary>
    /// <param name="startPosition"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    public override int FindFieldPosition(int startPosition, FindFieldOptions options) {
      // Every base result is shifted up by one, whatever its value; a field found in the first
      // cell comes back from the base as 0 and leaves as 1.
      var rcint = base.FindFieldPosition(startPosition, options);
      // Position is 1 based, so we increment by 1 to skip over the '0' - HACK
      return rcint + 1;
    }
  }
}
