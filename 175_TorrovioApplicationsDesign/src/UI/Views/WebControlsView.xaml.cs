/*
 * A Designer-only view, requested by its own class type, with no behavior beyond what its XAML
 * markup declares.
 */
using System.ComponentModel;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(WebControlsView), ServiceType.View, SupportedContainers.Designer)]
    public partial class WebControlsView : TorrovioUserControl
    {
        public WebControlsView()
        {
            // Builds the XAML-declared elements.
            this.InitializeComponent();
        }
    }
}
