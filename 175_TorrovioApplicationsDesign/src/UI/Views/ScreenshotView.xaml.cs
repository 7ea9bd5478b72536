/*
 * A Designer-only view, requested through the service lookup by its own class type, with content
 * defined in XAML.
 */
using System.ComponentModel;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(ScreenshotView), ServiceType.View, SupportedContainers.Designer)]
    public partial class ScreenshotView : TorrovioUserControl
    {
        public ScreenshotView()
        {
            // Loads the matching XAML layout.
            this.InitializeComponent();
        }
    }
}
