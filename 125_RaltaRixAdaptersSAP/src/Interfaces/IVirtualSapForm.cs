using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.SAP.Interfaces
{
    /// <summary>
    /// The broker of an SAP form, served by the SAP translator in the SAP GUI process (RaltaRix.Adapters.SAP.Interfaces.dll,
    /// which SapTargetFactory names among its files): the session text, and the session events SapFormTarget passes on.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualSapForm : IVirtualBroker
    {
        string GetSessionText(ref ObjectUri o);

        event VirtualEventDelegate SessionUpdating;
        event VirtualEventDelegate SessionUpdated;
        event VirtualEventDelegate SessionReplaced;
    }
}
