using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    /// <summary>
    /// One cell of the table designer's grid. It shows the cell's text and its schema (match, data or
    /// none) in the colours of <see cref="TableCellStyle"/>; cells outside the section being designed
    /// are drawn inactive. Its width follows the cell's column span.
    /// </summary>
    [ToolboxItem(false)]
    public class TableCellElement : UserControl
    {
        private const int COLUMN_WIDTH = 80;
        private const int CELL_HEIGHT = 32;

        private TableDesignerDriver mTableDesign;
        private TableRowElement mRow;
        private int mRowIndex;
        private int mColumnIndex;
        private bool mSelected;
        private bool mFocused;

        public event EventHandler<TableSchemaPartNameChangeEventArgs> NameChanged;

        public TableCellElement(TableDesignerDriver tableDesign, int rowIndex, int columnIndex, TableRowElement row)
        {
            mTableDesign = tableDesign;
            mRowIndex = rowIndex;
            mColumnIndex = columnIndex;
            mRow = row;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            BackColor = Color.White;
            Margin = new Padding(0);
            Size = new Size(COLUMN_WIDTH * Math.Max(1, ColSpan), CELL_HEIGHT);
        }

        public int RowIndex { get { return mRowIndex; } }

        public int ColumnIndex { get { return mColumnIndex; } }

        public TableMatchCacheRow RowMatchingCache
        {
            get { return mTableDesign.MatchingCache.GetRow(mRowIndex); }
        }

        public TableMatchCacheCell CellMatchingCache
        {
            get { return RowMatchingCache.GetCell(mColumnIndex); }
        }

        /// <summary>
        /// The layout element (the table or a section) whose panel holds this cell's row.
        /// </summary>
        public ITableElementContainer TableElementContainer
        {
            get
            {
                Control parent = Parent;
                while (parent != null && !(parent is ITableElementContainer))
                    parent = parent.Parent;
                return parent as ITableElementContainer;
            }
        }

        public TableSchemaCell Schema
        {
            get { return CellMatchingCache.Schema; }
        }

        public int ColSpan { get { return CellMatchingCache.ColumnSpan; } }

        public int RowSpan { get { return CellMatchingCache.RowSpan; } }

        public bool Selected
        {
            get { return mSelected; }
            set
            {
                if (mSelected != value)
                {
                    mSelected = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// A cell is inactive when its row does not belong to the section being designed (the whole
        /// table when none is): rows of other sections, or the table's own rows while a section is.
        /// </summary>
        public bool Inactive
        {
            get { return (object)RowMatchingCache.TableSection != (object)mTableDesign.ActiveDesignerTableSection; }
        }

        public string ToolTipText
        {
            get
            {
                TableSchemaCell schema = Schema;
                if (schema == null)
                    return CellMatchingCache.InnerText;
                return string.Format("{0} ({1})", schema.Name, GetStyle(false).Description);
            }
        }

        public void SetFocused(bool focused)
        {
            if (mFocused != focused)
            {
                mFocused = focused;
                Invalidate();
            }
        }

        protected virtual void OnNameChanged(TableSchemaPartNameChangeEventArgs e)
        {
            EventHandler<TableSchemaPartNameChangeEventArgs> handler = NameChanged;
            if (handler != null)
                handler(this, e);
        }

        private TableCellStyle GetStyle(bool withSelection)
        {
            if (withSelection && mSelected)
                return TableCellStyle.SelectedCellStyle;
            TableSchemaCell schema = Schema;
            bool inactive = Inactive;
            if (schema is TableSchemaDataCell)
                return inactive ? TableCellStyle.InactiveDataCellStyle : TableCellStyle.DataCellStyle;
            if (schema is TableSchemaMatchCell)
                return inactive ? TableCellStyle.InactiveMatchCellStyle : TableCellStyle.MatchCellStyle;
            return inactive ? TableCellStyle.InactiveCellStyle : TableCellStyle.DefaultCellStyle;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            TableCellStyle style = GetStyle(true);
            Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            using (Brush background = style.GetBackgroundBrush())
                e.Graphics.FillRectangle(background, ClientRectangle);
            using (Pen border = mFocused ? style.GetFocusedBorderPen() : style.GetBorderPen())
                e.Graphics.DrawRectangle(border, bounds);

            Rectangle textBounds = Rectangle.Inflate(bounds, -3, -2);
            using (Font font = style.GetFont())
            using (Brush foreground = style.GetForegroundBrush())
                e.Graphics.DrawString(CellMatchingCache.InnerText, font, foreground, textBounds);

            TableSchemaCell schema = Schema;
            string secondary = schema != null ? schema.Name : style.Description;
            if (!string.IsNullOrEmpty(secondary))
            {
                using (Font font = style.GetSecondaryTextFont())
                using (Brush brush = style.GetSecondaryTextBrush())
                using (StringFormat format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far })
                    e.Graphics.DrawString(secondary, font, brush, textBounds, format);
            }
        }

        protected override void Dispose(bool disposing)
        {
            mTableDesign = null;
            mRow = null;
            base.Dispose(disposing);
        }
    }
}
