/*
 * Carries an int trapFunction plus two shorts, keyboard and trapKeyMasked. Because the two shorts
 * share a type, swapped arguments compile unnoticed.
 */
namespace AxSessionLib
{
    public class _DSessionEvents_GotTrapFunctionEvent
    {
        public int trapFunction;
        public short keyboard;
        public short trapKeyMasked;

        public _DSessionEvents_GotTrapFunctionEvent(int trapFunction, short keyboard, short trapKeyMasked)
        {
            this.trapFunction = trapFunction;
            this.keyboard = keyboard;
            this.trapKeyMasked = trapKeyMasked;
        }
    }
}
