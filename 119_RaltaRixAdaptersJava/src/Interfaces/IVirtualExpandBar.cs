using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Java.Interfaces
{
    /// <summary>
    /// The Java broker's side of an SWT ExpandBar: its items, expanded and collapsed by index.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualExpandBar
    {
        string[] GetChildren(ref ObjectUri o);
        void CollapseItem(ref ObjectUri o, int index);
        void ExpandItem(ref ObjectUri o, int index);
        string GetItemText(ref ObjectUri o, int index);
        bool IsItemExpanded(ref ObjectUri o, int index);
    }
}
