using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF button or toggle button of the remote application.
    /// </summary>
    public interface IWPFButton : IWPFFrameworkElement
    {
    }
}
