/*
 * Extends the data-grid target contract with one operation, clicking a named button inside a given
 * row, which the data window control forwards to.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using System.Windows.Forms;
using RaltaRix.Adapters.DataGrid;

namespace RaltaRix.Adapters.PowerBuilder.Interfaces
{
    public interface IVirtualPowerBuilderGridTarget : IDataGridTarget
    {
        void PerformButtonClickInRow(int lRow, string Name);
    }
}
