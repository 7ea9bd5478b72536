/*
 * A screen object with no state of its own: every text, cursor and field call is forwarded to the
 * `DriftCOMSession` it was created with, which talks to the Drift container.
 */
using RaltaRix.Adapters.Text.NativeClasses;

namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.COM
{
    public class DriftCOMScreen : NativeScreen
    {
        /// <summary>
        /// Held as the concrete session type because the forwarded methods are internal to
        /// `DriftCOMSession`. The base class receives the same object.
        /// </summary>
        private DriftCOMSession mDriftSession;

        #region Constructor

        public DriftCOMScreen(DriftCOMSession session)
            : base(session)
        {
            mDriftSession = session;
        }
        #endregion

        #region Implementation of abstract methods

        public override string GetScreenText() 
        {
            return mDriftSession.GetScreenText();
        }

        public override void SetCursorPosition(int position)
        {
            mDriftSession.SetCursorPosition(position);
        }

        public override void CopyTextToScreen(int position, string text)
        {
            mDriftSession.CopyTextToScreen(position, text);
        }

        public override int GetCursorPosition() 
        { 
            return mDriftSession.GetCursorPosition();
        }

        /// <summary>
        /// The session moves `startingPosition` to the end of the returned field, so repeated calls
        /// walk the screen field by field.
        /// </summary>
        public override NativeField FindNextField(ref int startingPosition)
        {
            return mDriftSession.FindNextField(ref startingPosition);
        }
        #endregion
    }
}
