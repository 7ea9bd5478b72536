/*
 * Code-behind for the manage event sources window: it only loads its XAML, and the window
 * registers itself as a design service.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(ManageEventSourcesWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class ManageEventSourcesWindow : TorrovioWindow
    {
        public ManageEventSourcesWindow()
        {
            this.InitializeComponent();
        }
    }
}
