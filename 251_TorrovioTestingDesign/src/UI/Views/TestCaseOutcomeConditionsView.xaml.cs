/*
 * Code-behind for the view of a test case's outcome conditions. It is a test explorer member
 * control whose layout and behaviour come only from its XAML and base class, and it is registered
 * as transient.
 */
using System.Windows;
using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;
using Torrovio.Testing.Design.UI.Controls;

namespace Torrovio.Testing.Design.UI.Views
{
    [Service(typeof(TestCaseOutcomeConditionsView), ServiceType.Transient, SupportedContainers.ALL)]
    public partial class TestCaseOutcomeConditionsView : TestExplorerMemberControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseOutcomeConditionsView"/> class.
        /// </summary>
        public TestCaseOutcomeConditionsView()
        {
            // InitializeComponent builds the XAML-defined content. It has to run first, before
            // anything in the constructor reads elements declared in the markup.
            InitializeComponent();
        }

        #endregion // Constructor
    }
}
