/*
 * Builds common WinForms and drawing values, such as list view items, points, sizes and
 * rectangles, from plain numbers and strings, and tests an object for null.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Torrovio.Controls.Services;

public interface IDataTypeService
{
    ListViewItem GetListViewItem(string text, params string[] subItems);

    Point GetPoint(int x, int y);

    Rectangle GetRectangle(Point point, Size size);

    Rectangle GetRectangle(int x, int y, int width, int height);

    Size GetSize(int width, int height);

    bool IsObjectNull(object obj);
}
