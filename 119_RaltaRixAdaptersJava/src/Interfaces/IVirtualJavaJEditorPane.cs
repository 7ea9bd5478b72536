using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Java.Interfaces
{
    /// <summary>
    /// The Java broker's side of a Swing JEditorPane: its source, read whole or a piece at a time, and its links.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualJavaJEditorPane
    {
        string GetSource(ref ObjectUri o);
        string GetSourceIndex(ref ObjectUri o, int startIndex, int length);
        int GetSourceLength(ref ObjectUri o);
        string[] GetLinks(ref ObjectUri o);
        void ClickLinkIndex(ref ObjectUri o, int index);
        void PerformClickLinkIndex(ref ObjectUri o, int index);

        [IpcAsync]
        event VirtualEventDelegate PageLoaded;
    }
}
