using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF menu of the remote application.
    /// </summary>
    public interface IWPFMenu : IWPFFrameworkElement, IVirtualMenuBar
    {
    }
}
