/*
 * A Designer-only view, requested through the service lookup by its own class type, with layout
 * defined in XAML.
 */
using System.ComponentModel;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(WindowsView), ServiceType.View, SupportedContainers.Designer)]
    public partial class WindowsView : TorrovioUserControl
    {
        public WindowsView()
        {
            // Loads the matching XAML layout.
            this.InitializeComponent();
        }
    }
}
