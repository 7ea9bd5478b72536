using RaltaRix.Adapters.Design;
using System.Windows;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Supplies a WPF FrameworkElement for each legacy adapter designer tab.
    /// </summary>
    public interface ILegacyAdapterDesignerLoaderService
    {
        /// <summary>
        /// Gets the legacy virtual designer tab for the selected virtual control.
        /// </summary>
        /// <returns></returns>
        FrameworkElement GetLegacyDesignerTab(IAdapterDesignerControlTab tab);
    }
}
