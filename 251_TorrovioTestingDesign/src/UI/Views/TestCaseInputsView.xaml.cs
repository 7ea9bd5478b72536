/*
 * Code-behind for the test case inputs view, a test explorer member control with no logic beyond
 * loading its XAML. It is registered under its own type as transient and excluded from code
 * coverage analysis.
 */
using System.Windows;
using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;
using Torrovio.Testing.Design.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    [Service(typeof(TestCaseInputsView), ServiceType.Transient, SupportedContainers.ALL)]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class TestCaseInputsView : TestExplorerMemberControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseInputsView"/> class.
        /// </summary>
        public TestCaseInputsView()
        {
            // InitializeComponent loads the XAML layout. Any named element used before this call
            // would still be null, so new constructor code belongs after it.
            InitializeComponent();
        }

        #endregion // Constructor
    }
}
