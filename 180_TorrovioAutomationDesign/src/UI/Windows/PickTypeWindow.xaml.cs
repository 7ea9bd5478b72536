/*
 * Code-behind for the pick type window: it only loads its XAML and registers itself as a design
 * service.
 */
using System.Windows.Controls;
using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(PickTypeWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class PickTypeWindow : TorrovioWindow
    {
        public PickTypeWindow()
        {
            this.InitializeComponent();
        }
    }
}
