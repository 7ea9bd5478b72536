using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF radio button of the remote application.
    /// </summary>
    public interface IWPFRadioButton : IWPFFrameworkElement, IVirtualRadioButton
    {
    }
}
