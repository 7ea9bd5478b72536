using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// A button of the remote application; it is driven through the members of IVirtualControl (click, text).
    /// </summary>
    [ComVisible(true)]
    [Guid("2E907A57-6F62-4AEF-9E31-3894F9410010")]
    public interface IVirtualButton : IVirtualControl
    {
    }
}
