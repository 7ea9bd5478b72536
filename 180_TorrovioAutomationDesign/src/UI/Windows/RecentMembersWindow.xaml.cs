/*
 * Code-behind that only loads its XAML; unlike the other windows it derives from
 * TorrovioRepositioningWindow, and it registers itself as a design service.
 */
using Torrovio.RaltaRix;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(RecentMembersWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class RecentMembersWindow : TorrovioRepositioningWindow
    {
        public RecentMembersWindow()
        {
            this.InitializeComponent();
        }
    }
}
