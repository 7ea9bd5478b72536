using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// A panel of the remote application: a container of other controls.
    /// </summary>
    [ComVisible(true)]
    [Guid("C046CCCD-8A61-4FC9-A47E-6E796990C58D")]
    public interface IVirtualPanel : IVirtualControl
    {
    }
}
