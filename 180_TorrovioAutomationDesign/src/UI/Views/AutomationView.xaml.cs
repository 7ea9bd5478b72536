using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for AutomationView.xaml
    /// </summary>
    [DesignerView(200, ".pAutomation", KnownFileType.Automation, SupportsImport = true, SupportsTesting = true)]
    [Service(typeof(AutomationView), ServiceType.Design, SupportedContainers.Pag)]
    public partial class AutomationView : TorrovioUserControl
    {
        public AutomationView()
        {
            this.InitializeComponent();
        }
    }
}
