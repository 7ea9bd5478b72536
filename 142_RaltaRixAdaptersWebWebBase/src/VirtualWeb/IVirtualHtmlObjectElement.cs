using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An object element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlObjectElement : IVirtualHtmlElement
    {
        string GetUseMap(ref ObjectUri o);
    }
}
