using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// A panel of the remote application that scrolls its content.
    /// </summary>
    [ComVisible(true)]
    [Guid("E77B3B61-B3F0-4E24-86B6-58EF8EE6AA48")]
    public interface IVirtualScrollablePanel : IVirtualPanel, IVirtualScrollableControl
    {
    }
}
