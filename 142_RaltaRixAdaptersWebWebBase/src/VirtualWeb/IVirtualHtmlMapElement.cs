using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An image map element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlMapElement : IVirtualHtmlElement
    {
        string GetHtmlName(ref ObjectUri o);
    }
}
