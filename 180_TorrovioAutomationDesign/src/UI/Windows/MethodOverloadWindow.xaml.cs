/*
 * Code-behind for the method overload window: it only loads its XAML, and the window registers
 * itself as a design service.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Automation.Design.UI.Windows
{
    [Service(typeof(MethodOverloadWindow), ServiceType.Design, SupportedContainers.Pag)]
    public partial class MethodOverloadWindow : TorrovioWindow
    {
        public MethodOverloadWindow()
        {
            this.InitializeComponent();
        }
    }
}
