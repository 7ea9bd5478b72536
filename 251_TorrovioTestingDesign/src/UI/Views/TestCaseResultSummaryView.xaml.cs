using Torrovio.Core.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    public partial class TestCaseResultSummaryView : TorrovioUserControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseResultSummaryView"/> class.
        /// </summary>
        public TestCaseResultSummaryView()
        {
            // Loads the paired XAML. Nothing declared there exists before this call.
            InitializeComponent();
        }
        #endregion // Constructor
    }
}
