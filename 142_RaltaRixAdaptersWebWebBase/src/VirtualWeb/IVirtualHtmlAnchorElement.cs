using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An anchor (a) element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlAnchorElement : IVirtualHtmlElement
    {
        string GetHref(ref ObjectUri o);
        void SetHref(ref ObjectUri o, string value);
        string GetHtmlName(ref ObjectUri o);
        void SetHtmlName(ref ObjectUri o, string value);
        string GetHtmlTarget(ref ObjectUri o);
        void SetHtmlTarget(ref ObjectUri o, string value);
    }
}
