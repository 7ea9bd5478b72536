using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A row (tr) of a table.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlTableRowElement : IVirtualHtmlElement
    {
        string GetBackgroundColor(ref ObjectUri o);
        void SetBackgroundColor(ref ObjectUri o, string value);
        string GetBorderColor(ref ObjectUri o);
        void SetBorderColor(ref ObjectUri o, string value);
        IVirtualHtmlCollection GetCells(ref ObjectUri o);
        int GetRowIndex(ref ObjectUri o);
        int GetSectionIndex(ref ObjectUri o);
        string GetHorizontalAlign(ref ObjectUri o);
        void SetHorizontalAlign(ref ObjectUri o, string value);
        string GetVerticalAlign(ref ObjectUri o);
        void SetVerticalAlign(ref ObjectUri o, string value);
        int GetHtmlHeight(ref ObjectUri o);
        void SetHtmlHeight(ref ObjectUri o, string value);
        string GetHeightUnit(ref ObjectUri o);
    }
}
