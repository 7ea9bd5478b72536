using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.SAP.Interfaces
{
    /// <summary>
    /// The SAP "AxGrid" as the SAP translator serves it (RaltaRix.Adapters.SAP.Interfaces.dll): a virtual grid whose
    /// cells may hold an action button.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualSAPAxGrid : IVirtualGrid
    {
        void ClickCellButton(ref ObjectUri o, int row, int column);
    }
}
