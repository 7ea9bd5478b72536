/*
 * A Designer-only view, requested by its own class type, with no behavior beyond what its XAML
 * markup defines.
 */
using System.ComponentModel;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(LegacyWebControlsView), ServiceType.View, SupportedContainers.Designer)]
    public partial class LegacyWebControlsView : TorrovioUserControl
    {
        public LegacyWebControlsView()
        {
            // Builds the elements declared in XAML.
            this.InitializeComponent();
        }
    }
}
