using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF label or text block of the remote application.
    /// </summary>
    public interface IWPFLabel : IWPFFrameworkElement, IVirtualLabel
    {
    }
}
