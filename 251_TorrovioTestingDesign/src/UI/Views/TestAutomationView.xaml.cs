using Torrovio.RaltaRix;
using Torrovio.Studio.UI.Controls;
using Torrovio.Testing.Design.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    [Service(typeof(TestAutomationView), ServiceType.Transient, SupportedContainers.ALL)]
    public partial class TestAutomationView : TestExplorerMemberControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TestAutomationView"/> class.
        /// </summary>
        public TestAutomationView()
        {
            // The automationTabControl and resultsView fields are null until InitializeComponent
            // has loaded the XAML and created the nested results view.
            InitializeComponent();
        }
        #endregion // Constructor
    }
}
