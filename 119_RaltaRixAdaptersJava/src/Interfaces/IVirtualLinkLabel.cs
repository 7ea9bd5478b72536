using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Java.Interfaces
{
    /// <summary>
    /// The Java broker's side of a label holding links: a link clicked by its text, and the clicks of the user.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualLinkLabel : IVirtualLabel
    {
        void PerformLinkClick(ref ObjectUri o, string link);

        [IpcAsync]
        event LinkClickEventDelegate LinkClick;
    }

    /// <summary>
    /// Raised by the broker with the link that was clicked; true cancels the click.
    /// </summary>
    public delegate bool LinkClickEventDelegate(string link);
}
