using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// A static text of the remote application; its text is read through IVirtualControl.
    /// </summary>
    [ComVisible(true)]
    [Guid("110D04D0-00B5-4F84-96B6-3B3C4EFCCDEB")]
    public interface IVirtualLabel : IVirtualControl
    {
    }
}
