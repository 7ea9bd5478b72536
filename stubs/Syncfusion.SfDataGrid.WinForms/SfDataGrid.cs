// Stands in for Syncfusion's Windows Forms data grid (Syncfusion.SfDataGrid.WinForms, Syncfusion.Data.WinForms), a
// paid library that no registry here serves. A small working grid: it shows the records of its DataSource in the
// columns it has (made from the records' properties unless given), keeps the current cell and selection, and
// draws a plain table. It does not group, sort or filter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Syncfusion.Data;
using Syncfusion.WinForms.DataGrid.Enums;

namespace Syncfusion.Data
{
    /// <summary>An element shown by a group: a record or a group header.</summary>
    public abstract class NodeEntry
    {
        public abstract bool IsRecords { get; }
    }

    public class RecordEntry : NodeEntry
    {
        public RecordEntry(object data)
        {
            Data = data;
        }

        public object Data { get; }
        public override bool IsRecords => true;
    }

    public class Group
    {
        public IList<NodeEntry> DisplayElements { get; } = new List<NodeEntry>();
    }

    public class RecordsList : IEnumerable<RecordEntry>
    {
        private readonly List<RecordEntry> mRecords;

        internal RecordsList(IEnumerable<object> items)
        {
            mRecords = items.Select(i => new RecordEntry(i)).ToList();
        }

        public int Count => mRecords.Count;
        public RecordEntry this[int index] => mRecords[index];
        public object GetItemAt(int index) => index >= 0 && index < mRecords.Count ? mRecords[index].Data : null;
        public IEnumerator<RecordEntry> GetEnumerator() => mRecords.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The view of a data source: its records, and its top group when the view is grouped (never, here).</summary>
    public class CollectionViewAdv
    {
        internal CollectionViewAdv(IEnumerable source)
        {
            Records = new RecordsList(source?.Cast<object>() ?? Enumerable.Empty<object>());
        }

        public RecordsList Records { get; }
        public Group TopLevelGroup => null;
    }
}

namespace Syncfusion.WinForms.DataGrid.Enums
{
    public enum GridSelectionMode { None, Single, Multiple, Extended }
    public enum SelectionUnit { Row, Cell, Any }
}

namespace Syncfusion.WinForms.DataGrid
{
    /// <summary>Marks whether the designer copies a property when it clones the grid.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CloneableAttribute : Attribute
    {
        public CloneableAttribute(bool cloneable)
        {
            Cloneable = cloneable;
        }

        public bool Cloneable { get; }
    }

    public class GridColumn
    {
        public GridColumn() { }

        public GridColumn(string mappingName, string headerText)
        {
            MappingName = mappingName;
            HeaderText = headerText;
        }

        public string MappingName { get; set; }
        public string HeaderText { get; set; }
        public int Width { get; set; } = 100;
    }

    public class Columns : Collection<GridColumn>
    {
    }

    /// <summary>The part of the grid that holds its rows (row 0 is the header row).</summary>
    public class TableControl
    {
        internal TableControl(SfDataGrid grid)
        {
            Grid = grid;
        }

        public SfDataGrid Grid { get; }
        public int HeaderRowCount => 1;
    }

    public static class DataGridIndexResolver
    {
        /// <summary>The record index of a row index (rows below the header rows).</summary>
        public static int ResolveToRecordIndex(TableControl tableControl, int rowIndex) => rowIndex - tableControl.HeaderRowCount;

        public static int ResolveToRowIndex(TableControl tableControl, int recordIndex) => recordIndex + tableControl.HeaderRowCount;
    }

    public class CurrentCellManager
    {
        public int RowIndex { get; internal set; } = -1;
        public GridColumn Column { get; internal set; }
    }

    public class SfDataGrid : Control
    {
        private object mDataSource;
        private CollectionViewAdv mView = new CollectionViewAdv(null);
        private Columns mColumns = new Columns();

        public SfDataGrid()
        {
            DoubleBuffered = true;
            TableControl = new TableControl(this);
        }

        public event EventHandler SelectionChanged;

        public object DataSource
        {
            get => mDataSource;
            set
            {
                mDataSource = value;
                mView = new CollectionViewAdv(value as IEnumerable);
                if (AutoGenerateColumns && mColumns.Count == 0) GenerateColumns();
                Invalidate();
            }
        }

        public bool AutoGenerateColumns { get; set; } = true;

        public Columns Columns
        {
            get => mColumns;
            set { mColumns = value ?? new Columns(); Invalidate(); }
        }

        public CollectionViewAdv View => mView;
        public TableControl TableControl { get; }
        public CurrentCellManager CurrentCell { get; } = new CurrentCellManager();
        public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.Single;
        public SelectionUnit SelectionUnit { get; set; } = SelectionUnit.Row;
        public int SelectedIndex { get; set; } = -1;
        public object SelectedItem => mView.Records.GetItemAt(SelectedIndex);
        public int RowHeight { get; set; } = 22;

        private void GenerateColumns()
        {
            var first = mView.Records.FirstOrDefault()?.Data;
            if (first == null) return;
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(first))
            {
                if (pd.IsBrowsable) mColumns.Add(new GridColumn(pd.Name, pd.DisplayName));
            }
        }

        /// <summary>Makes the cell of the record (or record entry) and column the current cell and selects its row.</summary>
        public void SelectCell(object record, GridColumn column)
        {
            if (SelectionMode == GridSelectionMode.None) return;
            var data = record is RecordEntry entry ? entry.Data : record;
            var index = mView.Records.Select((r, i) => (r, i)).FirstOrDefault(t => Equals(t.r.Data, data)).i;
            if (mView.Records.GetItemAt(index) == null || !Equals(mView.Records.GetItemAt(index), data))
            {
                throw new ArgumentException("The record is not in the grid's view.", nameof(record));
            }
            SelectedIndex = index;
            CurrentCell.RowIndex = DataGridIndexResolver.ResolveToRowIndex(TableControl, index);
            CurrentCell.Column = column;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.Clear(BackColor);
            int x = 0;
            foreach (var column in mColumns)
            {
                g.FillRectangle(SystemBrushes.Control, x, 0, column.Width, RowHeight);
                g.DrawRectangle(SystemPens.ControlDark, x, 0, column.Width, RowHeight);
                TextRenderer.DrawText(g, column.HeaderText ?? column.MappingName, Font, new Rectangle(x + 2, 0, column.Width - 4, RowHeight), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                for (int r = 0; r < mView.Records.Count; r++)
                {
                    int y = (r + 1) * RowHeight;
                    if (y > Height) break;
                    var data = mView.Records[r].Data;
                    var value = data == null ? null : TypeDescriptor.GetProperties(data)[column.MappingName]?.GetValue(data);
                    if (r == SelectedIndex) g.FillRectangle(SystemBrushes.Highlight, x, y, column.Width, RowHeight);
                    g.DrawRectangle(SystemPens.ControlLight, x, y, column.Width, RowHeight);
                    TextRenderer.DrawText(g, Convert.ToString(value), Font, new Rectangle(x + 2, y, column.Width - 4, RowHeight),
                        r == SelectedIndex ? SystemColors.HighlightText : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
                x += column.Width;
            }
            TextRenderer.DrawText(g, "Syncfusion stand-in: no valid licence", Font, new Point(2, Height - Font.Height - 2), SystemColors.GrayText);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            int record = DataGridIndexResolver.ResolveToRecordIndex(TableControl, e.Y / RowHeight);
            int x = 0;
            var column = mColumns.FirstOrDefault(c => (x += c.Width) > e.X);
            if (record >= 0 && record < mView.Records.Count && column != null) SelectCell(mView.Records[record], column);
        }
    }
}
