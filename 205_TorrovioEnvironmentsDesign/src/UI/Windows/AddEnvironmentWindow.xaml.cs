using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Environments.Design.UI.Windows
{
    [Service(typeof(AddEnvironmentWindow), ServiceType.Regular, SupportedContainers.RaltaRix)]
    public partial class AddEnvironmentWindow : TorrovioWindow
    {
        public AddEnvironmentWindow()
        {
            InitializeComponent();
        }
    }
}
