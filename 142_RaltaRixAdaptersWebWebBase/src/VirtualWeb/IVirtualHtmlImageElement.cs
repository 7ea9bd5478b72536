using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An image element.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlImageElement : IVirtualHtmlElement
    {
        string GetSrc(ref ObjectUri o);
        void SetSrc(ref ObjectUri o, string value);
        string GetAlternateText(ref ObjectUri o);
        void SetAlternateText(ref ObjectUri o, string value);
        int GetHtmlWidth(ref ObjectUri o);
        void SetHtmlWidth(ref ObjectUri o, int value);
        int GetHtmlHeight(ref ObjectUri o);
        void SetHtmlHeight(ref ObjectUri o, int value);
        string GetImageAlignment(ref ObjectUri o);
        void SetImageAlignment(ref ObjectUri o, string value);
        string GetHtmlName(ref ObjectUri o);
        void SetHtmlName(ref ObjectUri o, string value);
        int GetHorizontalSpace(ref ObjectUri o);
        void SetHorizontalSpace(ref ObjectUri o, int value);
        int GetVerticalSpace(ref ObjectUri o);
        void SetVerticalSpace(ref ObjectUri o, int value);
        string GetUseMap(ref ObjectUri o);
    }
}
