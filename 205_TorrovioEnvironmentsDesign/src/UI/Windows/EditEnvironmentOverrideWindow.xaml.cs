using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Environments.Design.UI.Windows
{
    [Service(typeof(EditEnvironmentOverrideWindow), ServiceType.Regular, SupportedContainers.RaltaRix)]
    public partial class EditEnvironmentOverrideWindow : TorrovioWindow
    {
        public EditEnvironmentOverrideWindow()
        {
            InitializeComponent();
        }
    }
}
