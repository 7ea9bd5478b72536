using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// A group box of the remote application: a captioned frame around other controls.
    /// </summary>
    [ComVisible(true)]
    [Guid("A82E62A4-2706-41CD-AEBD-41FE6BCB9C75")]
    public interface IVirtualGroupBox : IVirtualControl
    {
    }
}
