/*
 * Code-behind for the design component error window: it only loads its XAML, and the window
 * registers itself as a design service.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(DesignComponentErrorWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class DesignComponentErrorWindow : TorrovioWindow
    {
        public DesignComponentErrorWindow()
        {
            this.InitializeComponent();
        }
    }
}
