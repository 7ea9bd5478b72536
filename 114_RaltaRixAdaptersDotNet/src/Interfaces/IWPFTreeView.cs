using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF tree view (or a vendor's tree) of the remote application.
    /// </summary>
    public interface IWPFTreeView : IWPFItemsControl, IVirtualTreeView
    {
    }
}
