using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// Handles a click on a link of a link label; returns whether the click was handled.
    /// </summary>
    public delegate bool LinkClickEventDelegate(string link);

    /// <summary>
    /// A Windows Forms link label of the remote application.
    /// </summary>
    public interface ILinkLabel : IVirtualLabel
    {
        void PerformLinkClick(ref ObjectUri o, string linkText);
        event LinkClickEventDelegate LinkClick;
    }
}
