using System.Windows;
using Torrovio.RaltaRix;
using Torrovio.Testing.Design.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    public partial class TestCaseActivitiesView : TestExplorerMemberControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseActivitiesView"/> class.
        /// </summary>
        public TestCaseActivitiesView()
        {
            // Loads the paired XAML. Nothing declared in it is available before this call returns.
            InitializeComponent();
        }

        #endregion // Constructor
    }
}
