/*
 * Code-behind for the new automation window: it only loads its XAML, and the window registers
 * itself as a design service.
 */
using Torrovio.RaltaRix;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(NewAutomationWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class NewAutomationWindow : TorrovioWindow
    {
        public NewAutomationWindow()
        {
            this.InitializeComponent();
        }
    }
}
