/*
 * Loads the split view's XAML and nothing else; the Service attribute names IAutomationSplitView,
 * not the concrete class, as the registered design service type.
 */
using Torrovio.Automation.Design.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Automation.Design.UI.Views
{
    [Service(typeof(IAutomationSplitView), ServiceType.Design, SupportedContainers.Pag)]
    public partial class AutomationSplitView : TorrovioUserControl, IAutomationSplitView
    {
        public AutomationSplitView()
        {
            this.InitializeComponent();
        }
    }
}
