/*
 * A Designer-only view, requested through the service lookup by its own class type, with layout
 * defined in XAML.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(InsightsView), ServiceType.View, SupportedContainers.Designer)]
    public partial class InsightsView : TorrovioUserControl
    {
        public InsightsView()
        {
            // Loads the matching XAML layout.
            this.InitializeComponent();
        }
    }
}
