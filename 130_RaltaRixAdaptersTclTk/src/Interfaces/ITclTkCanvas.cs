using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.TclTk.Interfaces
{
    /// <summary>
    /// A Tk canvas, answered by the TclTk translator injected into the Tcl/Tk program: the texts of its text items.
    /// </summary>
    [ComVisible(true)]
    public interface ITclTkCanvas
    {
        string[] GetTextItems(ref ObjectUri o);
    }
}
