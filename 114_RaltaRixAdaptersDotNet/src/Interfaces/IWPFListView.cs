using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF list view of the remote application.
    /// </summary>
    public interface IWPFListView : IWPFItemsControl
    {
    }
}
