using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An option of a select element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlOptionElement : IVirtualHtmlElement
    {
        bool GetSelected(ref ObjectUri o);
        void SetSelected(ref ObjectUri o, bool value);
        string GetValue(ref ObjectUri o);
        void SetValue(ref ObjectUri o, string value);
    }
}
