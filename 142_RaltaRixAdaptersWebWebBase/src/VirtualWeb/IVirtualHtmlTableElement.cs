using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A table element; sizes are set as text with their unit.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlTableElement : IVirtualHtmlElement
    {
        string GetAlign(ref ObjectUri o);
        void SetAlign(ref ObjectUri o, string value);
        string GetBackgroundColor(ref ObjectUri o);
        void SetBackgroundColor(ref ObjectUri o, string value);
        string GetBorderColor(ref ObjectUri o);
        void SetBorderColor(ref ObjectUri o, string value);
        string GetBackgroundImage(ref ObjectUri o);
        void SetBackgroundImage(ref ObjectUri o, string value);
        int GetBorder(ref ObjectUri o);
        void SetBorder(ref ObjectUri o, string value);
        string GetBorderUnit(ref ObjectUri o);
        int GetCellPadding(ref ObjectUri o);
        void SetCellPadding(ref ObjectUri o, string value);
        string GetCellPaddingUnit(ref ObjectUri o);
        int GetCellSpacing(ref ObjectUri o);
        void SetCellSpacing(ref ObjectUri o, string value);
        string GetCellSpacingUnit(ref ObjectUri o);
        IVirtualHtmlCollection GetCells(ref ObjectUri o);
        IVirtualHtmlCollection GetRows(ref ObjectUri o);
        int GetColumnCount(ref ObjectUri o);
        int GetHtmlWidth(ref ObjectUri o);
        void SetHtmlWidth(ref ObjectUri o, string value);
        string GetWidthUnit(ref ObjectUri o);
        int GetHtmlHeight(ref ObjectUri o);
        void SetHtmlHeight(ref ObjectUri o, string value);
        string GetHeightUnit(ref ObjectUri o);
    }
}
