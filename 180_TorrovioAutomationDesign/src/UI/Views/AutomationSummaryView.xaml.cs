/*
 * Loads the summary view's XAML and nothing else; the Service attribute names
 * IAutomationSummaryView, not the concrete class, as the registered design service type.
 */
using Torrovio.Automation.Design.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.UI.Views
{
    [Service(typeof(IAutomationSummaryView), ServiceType.Design, SupportedContainers.Pag)]
    public partial class AutomationSummaryView : TorrovioUserControl, IAutomationSummaryView
    {
        public AutomationSummaryView()
        {
            this.InitializeComponent();
        }
    }
}
