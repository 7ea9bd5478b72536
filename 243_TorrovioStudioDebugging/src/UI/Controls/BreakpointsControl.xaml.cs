/*
 * Code-behind for a user control defined in XAML, registered under its own type for the DDI
 * container only.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Studio.Debugging.UI.Controls
{
    [Service(typeof(BreakpointsControl), ServiceType.Service, SupportedContainers.DDI)]
    public partial class BreakpointsControl : TorrovioUserControl
    {
        /// <summary>
        /// Without the InitializeComponent call, the XAML content would never be loaded.
        /// </summary>
        public BreakpointsControl() => InitializeComponent();
    }
}
