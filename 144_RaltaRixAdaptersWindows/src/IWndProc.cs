/*
 * Lets several handlers share WndProc processing, each reporting a bool.
 */
using System.Windows.Forms;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Provides mechanism to allow stackable WndProc behavior
    /// </summary>
    public interface IWndProc
    {
        bool WndProc(ref Message m);
    }
}
