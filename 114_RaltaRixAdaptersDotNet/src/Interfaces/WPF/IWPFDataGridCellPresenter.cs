using RaltaRix.Adapters.DotNet.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces.WPF
{
    /// <summary>
    /// A WPF grid whose cells present content (a vendor's data presenter) of the remote application.
    /// </summary>
    public interface IWPFDataGridCellPresenter : IWPFFrameworkElement
    {
    }
}
