using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An embed element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlEmbedElement : IVirtualHtmlElement
    {
        string GetSrc(ref ObjectUri o);
    }
}
