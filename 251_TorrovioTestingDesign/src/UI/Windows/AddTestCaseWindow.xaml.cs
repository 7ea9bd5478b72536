/*
 * Transient window for adding a test case, built only from its XAML.
 */
using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Testing.Design.UI.Windows
{
    [Service(typeof(AddTestCaseWindow), ServiceType.Transient, SupportedContainers.ALL)]
    public partial class AddTestCaseWindow : TorrovioWindow
    {
        public AddTestCaseWindow()
        {
            // InitializeComponent loads the window's XAML layout.
            InitializeComponent();
        }
    }
}
