/*
 * Adds table cell layout members. Width and height are only set through SetWidth and SetHeight,
 * which take a value together with a SizeUnit; WidthUnit and HeightUnit only report the unit in
 * use. TableElement returns a table element target.
 */
using System;
using System.Drawing;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML table cell element target.
    /// </summary>
    public interface IHtmlTableCellElementTarget : IHtmlElementTarget
    {
        bool WrapText { get; set; }

        int ColumnSpan { get; set; }

        int RowSpan { get; set; }

        Uri BackgroundImage { get; set; }

        Color BackgroundColor { get; set; }

        Color BorderColor { get; set; }

        SizeUnit WidthUnit { get; }

        SizeUnit HeightUnit { get; }

        HorizontalAlignment HorizontalAlignment { get; set; }

        VerticalAlignment VerticalAlignment { get; set; }

        IHtmlTableElementTarget TableElement { get; }

        void SetWidth(int width, SizeUnit unit);

        void SetHeight(int height, SizeUnit unit);
    }
}
