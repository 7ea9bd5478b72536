/*
 * Adds row members to the common element contract: a read-only RowIndex, the row's cells as a
 * VirtualHtmlCollection, alignment and colour properties, and a TableElement that returns a table
 * target. Height changes only through SetHeight with a SizeUnit, and HeightUnit only reports it.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML table row element target.
    /// </summary>
    public interface IHtmlTableRowElementTarget : IHtmlElementTarget
    {
        int RowIndex { get; }

        VirtualHtmlCollection Cells { get; }

        HorizontalAlignment HorizontalAlignment { get; set; }

        VerticalAlignment VerticalAlignment { get; set; }

        Color BackgroundColor { get; set; }

        Color BorderColor { get; set; }

        SizeUnit HeightUnit { get; }

        IHtmlTableElementTarget TableElement { get; }

        void SetHeight(int height, SizeUnit unit);
    }
}
