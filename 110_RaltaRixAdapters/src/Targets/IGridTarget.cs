/*
 * Grid target addressed by integer row and column. It reads and writes cell values, clicks and
 * selects cells, selects rows and columns, scrolls a cell into view, and raises cell events with
 * GridEventArgs.
 */
namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Grid")]
    public interface IGridTarget : IControlTarget
    {
        int RowCount { get; }
        int ColumnCount { get; }
        int SelectedRow { get; }
        int SelectedColumn { get; }
        string GetCellValue(int row, int column);
        string GetColumnHeader(int column);
        /// <summary>
        /// Reverse of GetColumnHeader: it maps header text back to a column index.
        /// </summary>
        int GetColumnIndexByHeader(string header);
        void SetCellValue(int row, int column, string value);
        void ClickCell(int row, int column);
        void DoubleClickCell(int row, int column);
        void SelectCell(int row, int column);
        /// <summary>
        /// SelectRow and SelectColumn take a bool value alongside the index.
        /// </summary>
        void SelectRow(int row, bool value);
        void SelectColumn(int column, bool value);
        void EnsureVisible(int row, int column);
        event GridTargetEventHandler GridCellClicked;
        event GridTargetEventHandler GridCellDoubleClicked;
        event GridTargetEventHandler GridCellSelected;
    }
}
