using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Facets.Interfaces
{
    /// <summary>
    /// The Facets formatted list text interface answered by the Facets CerlCtl translator (reached through an IPC
    /// proxy): it tells when the list is about to reload its rows and when it has.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualFmtListText
    {
        [IpcAsync]
        event VirtualEventDelegate ChildrenUpdating;
        [IpcAsync]
        event VirtualEventDelegate ChildrenUpdated;
    }
}
