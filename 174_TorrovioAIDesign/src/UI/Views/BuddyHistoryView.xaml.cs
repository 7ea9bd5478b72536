/*
 * Code-behind with no logic of its own, which its Service attribute lists under its own type for
 * the Workbench container.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.AI.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for BuddyHistoryView.xaml
    /// </summary>
    [Service(typeof(BuddyHistoryView), ServiceType.User, SupportedContainers.Workbench)]
    public partial class BuddyHistoryView : TorrovioUserControl
    {
        public BuddyHistoryView()
        {
            // Loads the markup; the fields for named elements stay unset until this call.
            InitializeComponent();
        }
    }
}
