using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF tool bar (or a vendor's menu or ribbon) of the remote application.
    /// </summary>
    public interface IWPFToolBar : IWPFFrameworkElement, IVirtualToolBar
    {
    }
}
