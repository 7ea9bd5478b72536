/*
 * Code-behind for a test explorer member control that shows the test automation overview. It adds
 * no logic of its own. Its Service attribute registers it under its own type with
 * ServiceType.Transient for all supported containers.
 */
using System.Windows;
using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;
using Torrovio.Testing.Design.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    [Service(typeof(TestAutomationOverviewView), ServiceType.Transient, SupportedContainers.ALL)]
    public partial class TestAutomationOverviewView : TestExplorerMemberControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TestAutomationOverviewView"/> class.
        /// </summary>
        public TestAutomationOverviewView()
        {
            // WPF's InitializeComponent loads the companion XAML and builds the named elements, so
            // any later constructor code that uses those elements must come after this call.
            InitializeComponent();
        }
        #endregion // Constructor
    }
}
