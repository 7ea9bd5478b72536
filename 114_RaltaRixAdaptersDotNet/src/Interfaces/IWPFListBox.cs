using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF list box of the remote application.
    /// </summary>
    public interface IWPFListBox : IWPFItemsControl
    {
    }
}
