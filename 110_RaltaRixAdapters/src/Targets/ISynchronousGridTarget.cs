/*
 * Timed counterparts of the grid target's cell actions: each member takes the same arguments as
 * the IGridTarget member of the same name, plus a trailing timeout, and returns nothing.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface ISynchronousGridTarget
    {
        void SetCellValue(int row, int column, string value, int timeout);
        void ClickCell(int row, int column, int timeout);
        void DoubleClickCell(int row, int column, int timeout);
        void SelectCell(int row, int column, int timeout);
        void SelectRow(int row, bool value, int timeout);
        void SelectColumn(int column, bool value, int timeout);
        void EnsureVisible(int row, int column, int timeout);
    }
}
