using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.Testing.Design.UI.Controls;


namespace Torrovio.Testing.Design.UI.Views
{
    public partial class OverviewControlView : TestExplorerMemberControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewControlView"/> class.
        /// </summary>
        public OverviewControlView()
        {
            // InitializeComponent loads the XAML and sets this control's Name to
            // viewAutomationOverview.
            InitializeComponent();
        }

        #endregion // Constructor
    }
}
