using Torrovio.Testing.Design.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for TestCaseDetailsView.xaml
    /// </summary>
    public partial class TestCaseDetailsView : TestExplorerMemberControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseDetailsView"/> class.
        /// </summary>
        public TestCaseDetailsView()
        {
            // Loads the paired XAML. Nothing declared in it exists before this call.
            InitializeComponent();
        }
        
        #endregion // Constructor
    }
}
