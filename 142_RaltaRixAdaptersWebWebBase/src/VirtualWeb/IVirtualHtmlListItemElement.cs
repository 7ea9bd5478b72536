using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A list item (li) element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlListItemElement : IVirtualHtmlElement
    {
        string GetInnerText(ref ObjectUri o, int maxLength);
        void SetInnerText(ref ObjectUri o, string value);
    }
}
