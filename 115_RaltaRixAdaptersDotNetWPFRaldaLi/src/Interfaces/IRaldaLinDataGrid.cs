using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces
{
    /// <summary>
    /// A RaldaLin WPF data grid of the remote application, whose cells carry tool tips.
    /// </summary>
    public interface IRaldaLinDataGrid : IWPFDataGrid
    {
        string GetCellToolTipText(ref ObjectUri o, int row, int column);
        void SetCellToolTipText(ref ObjectUri o, int row, int column, string value);
    }
}
