/*
 * Presents an EXTRA COM session as a NativeScreen. Every read and write of screen text, cursor
 * position and field boundaries is passed unchanged to the session given to the constructor, which
 * holds the COM screen object.
 */
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.COM
{
    public class EXTRACOMScreen : NativeScreen
    {
        private EXTRACOMSession mExtraSession;

        public EXTRACOMScreen(EXTRACOMSession session) : base(session)
        {
            mExtraSession = session;
            // Switches off the inherited runtime field validation for every screen built this way.
            mDoRuntimeFieldValidation = false;
        }

        public override string GetScreenText()
        {
            return mExtraSession.GetScreenText();
        }

        public override void SetCursorPosition(int position)
        {
            mExtraSession.SetCursorPosition(position);
        }

        public override void CopyTextToScreen(int position, string text)
        {
            mExtraSession.CopyTextToScreen(position, text);
        }

        public override int GetCursorPosition()
        {
            return mExtraSession.GetCursorPosition();
        }

        public override NativeField FindNextField(ref int startingPosition)
        {
            return mExtraSession.FindNextField(ref startingPosition);
        }
    }
}
