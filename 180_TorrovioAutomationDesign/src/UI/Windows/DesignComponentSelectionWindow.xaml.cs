/*
 * Code-behind for the design component selection window: it only loads its XAML, and the window
 * registers itself as a design service.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(DesignComponentSelectionWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class DesignComponentSelectionWindow : TorrovioWindow
    {
        public DesignComponentSelectionWindow()
        {
            this.InitializeComponent();
        }
    }
}
