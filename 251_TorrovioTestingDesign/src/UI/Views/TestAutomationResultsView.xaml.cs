using Torrovio.RaltaRix;
using Torrovio.Testing.Design.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    [Service(typeof(TestAutomationResultsView), ServiceType.Transient, SupportedContainers.ALL)]
    public partial class TestAutomationResultsView : TestExplorerMemberControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TestAutomationResultsView"/> class.
        /// </summary>
        public TestAutomationResultsView()
        {
            // Loads the paired XAML. Nothing declared there can be used before this call.
            InitializeComponent();
        }
        #endregion // Constructor
    }
}
