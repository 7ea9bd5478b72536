using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Facets.Interfaces
{
    /// <summary>
    /// The MFC toolbar menu button interface answered by the Facets CerlCtl translator (reached through an IPC proxy).
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualMFCToolBarMenuButton
    {
        void PerformClickTopLevelItem(ref ObjectUri o, int itemIndex);
    }
}
