/*
 * Code-behind with no logic of its own, which its Service attribute lists under the IBuddyControl
 * interface rather than its own type, for the Workbench container.
 */
using Torrovio.AI.Design.Services;
using Torrovio.AI.Design.UI.Views;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.AI.Design.UI.Windows
{
    /// <summary>
    /// Interaction logic for BuddyControl.xaml
    /// </summary>
    [Service(typeof(IBuddyControl), ServiceType.User, SupportedContainers.Workbench)]
    public partial class BuddyControl : TorrovioUserControl, IBuddyControl
    {
        public BuddyControl()
        {
            // Loads the control's markup.
            InitializeComponent();
        }       
    }
}
