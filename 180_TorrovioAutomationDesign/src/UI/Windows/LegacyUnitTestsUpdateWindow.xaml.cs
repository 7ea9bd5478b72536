/*
 * Code-behind for the legacy unit tests update window: it only loads its XAML, and it registers
 * itself as a design service.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(LegacyUnitTestsUpdateWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class LegacyUnitTestsUpdateWindow : TorrovioWindow
    {
        public LegacyUnitTestsUpdateWindow()
        {
            this.InitializeComponent();
        }
    }
}
