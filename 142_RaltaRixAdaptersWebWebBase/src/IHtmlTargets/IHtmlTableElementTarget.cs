/*
 * Adds table-wide structure and layout members, with Rows and Cells returned as
 * VirtualHtmlCollection results and ColumnCount read-only. Width and height have no property
 * setters and change only through SetWidth and SetHeight, which take a value and a SizeUnit
 * together. CellPadding, CellSpacing and Border also have plain integer setters, while the padding
 * and spacing unit properties only report the current unit.
 */
using System;
using System.Drawing;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML table element target.
    /// </summary>
    public interface IHtmlTableElementTarget : IHtmlElementTarget
    {
        VirtualHtmlCollection Rows { get; }

        VirtualHtmlCollection Cells { get; }

        HorizontalAlignment HorizontalAlignment { get; set; }

        Uri BackgroundImage { get; set; }

        Color BackgroundColor { get; set; }

        Color BorderColor { get; set; }

        int Border { get; set; }

        int CellPadding { get; set; }

        SizeUnit CellPaddingUnit { get; }

        int CellSpacing { get; set; }

        SizeUnit CellSpacingUnit { get; }

        int ColumnCount { get; }

        SizeUnit WidthUnit { get; }

        SizeUnit HeightUnit { get; }

        void SetWidth(int width, SizeUnit unit);

        void SetHeight(int height, SizeUnit unit);

        void SetCellPadding(int padding, SizeUnit unit);

        void SetCellSpacing(int spacing, SizeUnit unit);

        void SetBorder(int border, SizeUnit unit);
    }
}
