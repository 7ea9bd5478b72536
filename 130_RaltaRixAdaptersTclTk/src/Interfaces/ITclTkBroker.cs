using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.TclTk.Interfaces
{
    /// <summary>
    /// The broker of a Tk root window, answered by the TclTk translator injected into the Tcl/Tk program
    /// (formerly shipped as RaltaRix.Adapters.TclTk.Interfaces.dll with its type library): the menus of the root window.
    /// </summary>
    [ComVisible(true)]
    public interface ITclTkBroker : IVirtualBroker
    {
        string[] GetMenuPathNames(ref ObjectUri o);
        int GetMenuEntryCount(ref ObjectUri o, string menuPath);
        string GetMenuEntryLabel(ref ObjectUri o, string menuPath, int index);
        void ClickMenuEntry(ref ObjectUri o, string menuPath, int index, bool async);
    }
}
