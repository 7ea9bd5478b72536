/*
 * Code-behind for a view defined in XAML, registered with IDebuggerToolsView as its service type
 * for both the DDI and Studio containers.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Debugging.Services;
using System.Windows;

namespace Torrovio.Studio.Debugging.UI.Views
{
    [Service(typeof(IDebuggerToolsView), ServiceType.Service, SupportedContainers.DDI | SupportedContainers.Studio)]
    public partial class DebuggerToolsView : TorrovioUserControl, IDebuggerToolsView
    {
        /// <summary>
        /// InitializeComponent builds the view's visual tree from XAML.
        /// </summary>
        public DebuggerToolsView() => InitializeComponent();
    }
}
