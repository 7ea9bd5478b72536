using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// The PowerBuilder-specific interface of a DataWindow, answered by the PowerBuilder translator
    /// injected into the PowerBuilder program (reached through an IPC proxy).
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualPowerBuilderGrid
    {
        void InitializeChildren(ref ObjectUri o);
        string GetControlName(ref ObjectUri o);

        string Describe(ref ObjectUri o, string expression);
        string DescribeData(ref ObjectUri o, int column, string expression);
        void Modify(ref ObjectUri o, string expression);

        int GetRowCount(ref ObjectUri o);
        int GetColumnCount(ref ObjectUri o);
        string LookupDisplayValue(ref ObjectUri o, int row, int column);

        int GetCount(ref ObjectUri o, int column);
        int GetSelectedIndex(ref ObjectUri o, int column);
        void SetSelectedIndex(ref ObjectUri o, int column, int index);
        int SetSelectedIndexByValue(ref ObjectUri o, int column, string searchValue);
        int SetSelectedIndexByExpression(ref ObjectUri o, int column, string expression);

        void PerformButtonClick(ref ObjectUri o, string name);
        void PerformButtonClickInRow(ref ObjectUri o, int row, string name);
        void HighlightCell(ref ObjectUri o, int row, int column);
    }
}
