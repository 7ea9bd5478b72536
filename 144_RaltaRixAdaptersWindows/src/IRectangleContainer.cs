/*
 * Abstracts a set of rectangles with one selected: list them, find the one containing a point,
 * test selection, delete by bounds.
 */
using System.Collections;
using System.Drawing;

namespace RaltaRix.Adapters.Windows
{
    public interface IRectangleContainer
    {
        ArrayList Rectangles { get; set; }

        Rectangle SelectedRectangle { get; set; }

        Rectangle InRectangle(Point point);

        bool IsSelected(Rectangle rect);

        void DeleteRectangle(Rectangle rect);
    }
}
