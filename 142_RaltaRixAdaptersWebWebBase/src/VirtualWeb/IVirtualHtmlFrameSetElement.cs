using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A frameset element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlFrameSetElement : IVirtualHtmlElement
    {
        int GetColumns(ref ObjectUri o);
        int GetRows(ref ObjectUri o);
    }
}
