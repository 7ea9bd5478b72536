using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A frame or iframe element and the document it shows.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlFrameElement : IVirtualHtmlElement
    {
        IVirtualHtmlDocument GetContentDocument(ref ObjectUri o);
        string GetHtmlName(ref ObjectUri o);
        void SetHtmlName(ref ObjectUri o, string value);
        string GetSrc(ref ObjectUri o);
        void SetSrc(ref ObjectUri o, string value);
        void Refresh(ref ObjectUri o, bool force);
    }
}
