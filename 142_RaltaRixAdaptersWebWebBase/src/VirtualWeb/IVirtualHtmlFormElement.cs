using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A form element; GetAction is null when the form has no action.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlFormElement : IVirtualHtmlElement
    {
        string GetAction(ref ObjectUri o);
        IVirtualHtmlCollection GetElements(ref ObjectUri o);
        string GetHtmlTarget(ref ObjectUri o);
        void SetHtmlTarget(ref ObjectUri o, string value);
        string GetMethod(ref ObjectUri o);
        void SetMethod(ref ObjectUri o, string value);
        void Reset(ref ObjectUri o);
        void Submit(ref ObjectUri o);
    }
}
