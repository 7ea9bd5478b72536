/*
 * Code-behind for a WPF user control that carries a Service attribute naming its own type,
 * ServiceType.AssemblyService and the TorrovioStudio container.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Text.Design.UI.Views
{
    [Service(typeof(SessionView), ServiceType.AssemblyService,
        SupportedContainers.TorrovioStudio)]
    public partial class SessionView : TorrovioUserControl
    {
        public SessionView()
        {
            // Builds the control's visual tree from its paired XAML.
            this.InitializeComponent();
        }
    }
}
