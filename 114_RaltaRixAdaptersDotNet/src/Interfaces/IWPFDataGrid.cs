using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF data grid (or a vendor's grid) of the remote application.
    /// </summary>
    public interface IWPFDataGrid : IWPFItemsControl
    {
    }
}
