/*
 * Gives a keystroke sender a window handle and a way to focus it.
 */
namespace RaltaRix.Adapters.Windows
{
    public interface ISendKeys
    {
        System.IntPtr SendKeysGetWindowHandle();

        void SendKeysFocus();
    }
}
