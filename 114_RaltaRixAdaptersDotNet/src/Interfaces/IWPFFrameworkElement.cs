using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF framework element of the remote application.
    /// </summary>
    public interface IWPFFrameworkElement : IWPFVisual
    {
    }
}
