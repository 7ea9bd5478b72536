using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An element of a web page in the browser.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlElement : IVirtualHtmlObject
    {
    }
}
