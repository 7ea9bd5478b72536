/*
 * Reads the content of a data grid cell, addressed by row and column, as strings.
 */
using RaltaRix.Adapters.DotNet.WPF;

namespace RaltaRix.Adapters.DotNet.WPF.Targets
{
    public interface IDataGridCellPresenterTarget
    {
        string[] GetCellContent(int row, int column);
    }
}
