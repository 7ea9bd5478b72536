using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces
{
    /// <summary>
    /// The current view of Siebel Open UI: its names, its list and navigation elements, and ViewLoaded when a view was loaded.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualSiebelView : IVirtualHtmlElement
    {
        string GetSiebelName(ref ObjectUri o);
        string GetViewTitle(ref ObjectUri o);
        string GetUniqueViewIdentifier(ref ObjectUri o);
        IVirtualHtmlCollection GetListTargetsForCurrentView(ref ObjectUri o);
        IVirtualHtmlCollection GetNavTargetsForCurrentView(ref ObjectUri o);
        bool IsElementViewChild(ref ObjectUri o, IVirtualHtmlElement element);
        [IpcAsync]
        event SiebelViewLoadedEventDelegate ViewLoaded;
    }
}
