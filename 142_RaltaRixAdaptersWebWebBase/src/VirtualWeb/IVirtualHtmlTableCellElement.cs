using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A cell (td, th) of a table.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlTableCellElement : IVirtualHtmlElement
    {
        string GetBackgroundColor(ref ObjectUri o);
        void SetBackgroundColor(ref ObjectUri o, string value);
        string GetBorderColor(ref ObjectUri o);
        void SetBorderColor(ref ObjectUri o, string value);
        string GetBackgroundImage(ref ObjectUri o);
        void SetBackgroundImage(ref ObjectUri o, string value);
        int GetCellIndex(ref ObjectUri o);
        int GetColSpan(ref ObjectUri o);
        void SetColSpan(ref ObjectUri o, int value);
        int GetRowSpan(ref ObjectUri o);
        void SetRowSpan(ref ObjectUri o, int value);
        string GetHorizontalAlign(ref ObjectUri o);
        void SetHorizontalAlign(ref ObjectUri o, string value);
        string GetVerticalAlign(ref ObjectUri o);
        void SetVerticalAlign(ref ObjectUri o, string value);
        int GetHtmlWidth(ref ObjectUri o);
        void SetHtmlWidth(ref ObjectUri o, string value);
        string GetWidthUnit(ref ObjectUri o);
        int GetHtmlHeight(ref ObjectUri o);
        void SetHtmlHeight(ref ObjectUri o, string value);
        string GetHeightUnit(ref ObjectUri o);
        bool GetWrap(ref ObjectUri o);
        void SetWrap(ref ObjectUri o, bool value);
    }
}
