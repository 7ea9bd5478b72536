using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF expander of the remote application.
    /// </summary>
    public interface IWPFExpander : IWPFFrameworkElement
    {
    }
}
