/*
 * Has the same shape as the trap-function event, with trapKey in place of trapFunction. Keyboard
 * and trapKeyMasked are both short, so their argument order matters.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_GotTrapKeyEvent
    {
        public int trapKey;
        public short keyboard;
        public short trapKeyMasked;

        public _DSessionEvents_GotTrapKeyEvent(int trapKey, short keyboard, short trapKeyMasked)
        {
            this.trapKey = trapKey;
            this.keyboard = keyboard;
            this.trapKeyMasked = trapKeyMasked;
        }
    }
}
