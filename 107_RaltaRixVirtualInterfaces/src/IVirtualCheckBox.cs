using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// A check box of the remote application.
    /// </summary>
    [ComVisible(true)]
    [Guid("8F0FD991-9360-4C73-BDAC-900D0434F8CF")]
    public interface IVirtualCheckBox : IVirtualCheckControl
    {
    }
}
