using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF items control of the remote application.
    /// </summary>
    public interface IWPFItemsControl : IWPFFrameworkElement
    {
    }
}
