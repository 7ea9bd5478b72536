/*
 * Fulfils the NativeScreen contract by forwarding screen text reads, cursor reads and moves, and
 * text writes to the owning PowerTermCOMSession, which makes the COM calls. It keeps no state
 * beyond that session reference.
 */
using RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common;
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.COM
{
    public class PowerTermCOMScreen : NativeScreen
    {
        private PowerTermCOMSession mPtSession;

        public PowerTermCOMScreen(PowerTermCOMSession session)
            : base(session)
        {
            mPtSession = session as PowerTermCOMSession;
        }

        public override string GetScreenText()
        {
            return mPtSession.GetScreenText();
        }

        public override void SetCursorPosition(int position)
        {
            // Positions are 1-based linear offsets, which the session converts to row and column.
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
    }
}
