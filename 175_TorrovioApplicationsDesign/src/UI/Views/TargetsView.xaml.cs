/*
 * A Designer-only view, requested by its own class type, with its whole layout defined in XAML.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(TargetsView), ServiceType.View, SupportedContainers.Designer)]
    public partial class TargetsView : TorrovioUserControl
    {
        public TargetsView()
        {
            // Builds the XAML layout before first use.
            this.InitializeComponent();
        }
    }
}
