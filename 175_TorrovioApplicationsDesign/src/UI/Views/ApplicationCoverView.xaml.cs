/*
 * A Designer-only view, requested by its own class type, whose content is defined in its XAML.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(ApplicationCoverView), ServiceType.View, SupportedContainers.Designer)]
    public partial class ApplicationCoverView : TorrovioUserControl
    {
        public ApplicationCoverView()
        {
            // Builds the XAML layout before first use.
            this.InitializeComponent();
        }
    }
}
