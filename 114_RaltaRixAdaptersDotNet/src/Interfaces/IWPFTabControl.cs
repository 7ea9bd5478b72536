using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF tab control of the remote application.
    /// </summary>
    public interface IWPFTabControl : IWPFFrameworkElement, IVirtualTabStrip
    {
    }
}
