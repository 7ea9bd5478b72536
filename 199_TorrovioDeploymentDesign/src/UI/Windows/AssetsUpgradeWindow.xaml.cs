/*
 * Window code derived from TorrovioWindow, with all content in XAML and a Service attribute
 * declaring it transient for Studio containers.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Deployment.Design.UI.Windows
{
    /// <summary>
    /// Interaction logic for AssetsUpgradeWindow.xaml
    /// </summary>
    [Service(typeof(AssetsUpgradeWindow), ServiceType.Transient, SupportedContainers.Studio)]
    public partial class AssetsUpgradeWindow : TorrovioWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AssetsUpgradeWindow()
        {
            // This loads the XAML element tree. Without it the window shows nothing.
            InitializeComponent();
        }
    }
}
