/*
 * Combo box inside a grid cell, whose item count, items and selected index are read and set per
 * row and column; its change events are plain EventHandler and carry no cell position.
 */
using System;

namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Combo Box")]
    public interface IGridCellComboBoxTarget : IControlTarget
    {
        int GetCount( int row, int col);
        string[] GetItems(int row, int col);
        int GetSelectedIndex(int row, int col);
        void SetSelectedIndex(int row, int col, int index);
        event EventHandler SelectedIndexChanged;
        event EventHandler Updated;
    }
}
