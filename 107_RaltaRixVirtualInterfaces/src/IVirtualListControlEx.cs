/*
 * Fetches items by start index and count instead of all at once, and reads or sets the selection
 * by item text rather than by index.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("4CEAF952-9751-4926-B893-E62B51F8241C")]
    public interface IVirtualListControlEx
    {
        Int32 GetCountEx(ref ObjectUri o);
        string[] GetItemsEx(ref ObjectUri o, int startIndex, int count);
        string GetSelectedItemEx(ref ObjectUri o);
        void SetSelectedItemEx(ref ObjectUri o, string value);
    }
}
