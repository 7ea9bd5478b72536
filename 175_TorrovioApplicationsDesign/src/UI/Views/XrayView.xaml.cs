/*
 * A Designer-only view, requested by its own class type, with its whole content defined in XAML.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(XrayView), ServiceType.View, SupportedContainers.Designer)]
    public partial class XrayView : TorrovioUserControl
    {
        public XrayView()
        {
            // Builds the XAML layout before first use.
            this.InitializeComponent();
        }
    }
}
