/*
 * TorrovioWindow code whose content comes wholly from XAML; its Service attribute lists it as a
 * transient service under Studio containers.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.Deployment;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Deployment.Design.UI.Windows
{

    /// <summary>
    /// Interaction logic for AssetsWindow.xaml
    /// </summary>
    [Service(typeof(AssetsWindow), ServiceType.Transient, SupportedContainers.Studio)]
    public partial class AssetsWindow : TorrovioWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AssetsWindow()
        {
            // This creates and connects the elements declared in the window's XAML markup.
            InitializeComponent();
        }
    }
}
