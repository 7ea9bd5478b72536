/*
 * Designer control for one row of the table grid, holding the cell elements of that row and
 * stacked vertically by row number. The row stores no selection state of its own: selection is
 * read from its cells and written to them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
  [ToolboxItem(false)]
  public partial class TableRowElement : UserControl, ITableElement
  {
    private IList<TableCellElement> mCells;
    private TableMatchCacheRow mRowMatchingCache;
    private int mRowNumber;

    public TableRowElement(TableMatchCacheRow rowMatchingCache, int RowNumber)
    {
      InitializeComponent();

      mRowMatchingCache = rowMatchingCache;
      mRowNumber = RowNumber;

      // Rows are placed one control height apart. With the 10-pixel height set in
      // InitializeComponent, row 3 sits at y = 30.
      base.Location = new Point(0, RowNumber * base.Height);
      mCells = new List<TableCellElement>();
    }

    public IList<TableCellElement> Cells
    {
      get { return mCells; }
    }

    public int RowNumber
    {
      get { return mRowNumber; }
    }


    public bool Selected
    {
      get
      {
        // True only when every cell is selected. It is also true for a row with no cells.
        int count = mCells.Count;
        for (int i = 0; i < count; i++)
        {
          if (!mCells[i].Selected)
          {
            return false;
          }
        }
        return true;
      }
      set
      {
        int count = mCells.Count;
        for (int i = 0; i < count; i++)
        {
          mCells[i].Selected = value;
        }
      }
    }

    public TableSchemaRow Schema
    {
      get { return mRowMatchingCache.Schema; }
    }

    protected override void Dispose(bool disposing)
    {
      if (this.mCells != null)
      {
        // The list is cleared and released whether or not disposing is true. The cell controls
        // themselves are not disposed here.
        this.mCells.Clear(); 
        this.mCells = null;
      }

      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
