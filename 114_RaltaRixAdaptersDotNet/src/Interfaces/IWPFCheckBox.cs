using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF check box of the remote application.
    /// </summary>
    public interface IWPFCheckBox : IWPFFrameworkElement
    {
    }
}
