/*
 * Root test explorer user control. Unlike the member views, which register under their concrete
 * types, its Service attribute keys it by the ITestExplorerControl interface, so the container
 * hands it out through that interface as a transient instance.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;
using Torrovio.Testing.Design.Services;

namespace Torrovio.Testing.Design.UI.Views
{
    [Service(typeof(ITestExplorerControl), ServiceType.Transient, SupportedContainers.ALL)]
    public partial class TestExplorerControl : TorrovioUserControl, ITestExplorerControl
    {
        #region Constructor&Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TestExplorerControl"/> class.
        /// </summary>
        public TestExplorerControl()
        {
            // InitializeComponent loads the explorer's XAML. The class implements
            // ITestExplorerControl with no members of its own, so everything the interface
            // requires comes from TorrovioUserControl.
            InitializeComponent();
        }

        #endregion // Constructor&Destructor
    }
}
