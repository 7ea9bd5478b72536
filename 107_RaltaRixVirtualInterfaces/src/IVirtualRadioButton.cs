using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// A radio button of the remote application.
    /// </summary>
    [ComVisible(true)]
    [Guid("AEC2CF0C-CEC9-4C7A-A428-0702A957C5DA")]
    public interface IVirtualRadioButton : IVirtualCheckControl
    {
    }
}
