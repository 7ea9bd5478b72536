using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A browser embedded through CEF; its windows are known by their handles.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualCefBrowser : IVirtualBrowser
    {
        int GetWindowIdFromHandle(ref ObjectUri o, ulong hwnd);
    }
}
