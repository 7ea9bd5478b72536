/*
 * Extends window-hook event data with a window location and size, using System.Drawing types.
 */
using System.Drawing;

namespace RaltaRix.Server.Events
{
    public interface IWindowMoveEventArgs : IWinHookEventArgs
    {
        Point Location { get; }
        Size Size { get; }
    }
}
