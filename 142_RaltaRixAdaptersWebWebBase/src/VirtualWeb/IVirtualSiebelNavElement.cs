using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces
{
    /// <summary>
    /// A navigation element of Siebel Open UI (view tabs or the navigation control bar); Navigating is raised before it navigates.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualSiebelNavElement : IVirtualHtmlElement
    {
        SiebelNavStyle GetSiebelNavStyle(ref ObjectUri o);
        bool GetIsViewChild(ref ObjectUri o);
        void Navigate(ref ObjectUri o, string data);
        void StartNavCancel(ref ObjectUri o, string data);
        [IpcAsync]
        event SiebelNavEventDelegate Navigating;
    }
}
