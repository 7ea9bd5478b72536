/*
 * Code-behind for the manage properties window: it only loads its XAML, and the window registers
 * itself as a design service.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(ManagePropertiesWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class ManagePropertiesWindow : TorrovioWindow
    {
        public ManagePropertiesWindow()
        {
            this.InitializeComponent();
        }
    }
}
