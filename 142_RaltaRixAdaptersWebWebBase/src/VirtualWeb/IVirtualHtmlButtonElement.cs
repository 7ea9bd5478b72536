using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A button element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlButtonElement : IVirtualHtmlElement
    {
        string GetButtonType(ref ObjectUri o);
        string GetHtmlName(ref ObjectUri o);
        void SetHtmlName(ref ObjectUri o, string value);
        string GetHtmlValue(ref ObjectUri o);
        void SetHtmlValue(ref ObjectUri o, string value);
    }
}
