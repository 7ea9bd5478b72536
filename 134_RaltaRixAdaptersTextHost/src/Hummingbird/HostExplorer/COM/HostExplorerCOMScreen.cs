/*
 * Gives the text framework its screen operations (read text, get and set the cursor, write text at
 * a position) by forwarding each one to the owning session, which does the COM work.
 */
namespace RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.COM
{
    public class HostExplorerCOMScreen : RaltaRix.Adapters.Text.NativeClasses.NativeScreen
    {
        #region Private member vars

        private HostExplorerCOMSession mPtSession;

        #endregion

        #region Constructors

        public HostExplorerCOMScreen(HostExplorerCOMSession session)
            : base(session)
        {
            // Kept with its concrete type so the session's internal methods can be called without
            // casting.
            mPtSession = session;
        }

        #endregion

        #region Public methods

        public override string GetScreenText()
        {
            return mPtSession.GetScreenText();
        }

        public override void SetCursorPosition(int position)
        {
            mPtSession.SetCursorPosition(position);
        }

        public override void CopyTextToScreen(int position, string text)
        {
            mPtSession.CopyTextToScreen(position, text);
        }

        public override int GetCursorPosition()
        {
            return mPtSession.GetCursorPosition();
        }
        #endregion
    }

}
