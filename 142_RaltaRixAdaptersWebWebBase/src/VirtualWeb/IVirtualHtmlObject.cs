using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An object of a web page in the browser (an element, a document or a collection); Release lets the page drop it.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlObject : IVirtualControl
    {
        void Release(ref ObjectUri o);
    }
}
