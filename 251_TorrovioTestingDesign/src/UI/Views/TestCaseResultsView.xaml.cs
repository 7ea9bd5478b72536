using System.Windows;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    public partial class TestCaseResultsView : TorrovioUserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseResultsView"/> class.
        /// </summary>
        public TestCaseResultsView()
        {
            // Loads the paired XAML. Nothing declared in it is available earlier.
            InitializeComponent();
        }

        #endregion // Constructor
    }
}
