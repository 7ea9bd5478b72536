using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Environments.Design.UI.Windows
{
    [Service(typeof(SelectEnvironmentWindow), ServiceType.Regular, SupportedContainers.RaltaRix)]
    public partial class SelectEnvironmentWindow : TorrovioWindow
    {
        public SelectEnvironmentWindow()
        {
            InitializeComponent();
        }
    }
}
