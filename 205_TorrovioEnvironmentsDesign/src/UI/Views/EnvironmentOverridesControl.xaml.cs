using Torrovio.Core.UI.Controls;
using Torrovio.Environments.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Environments.Design.UI.Views
{
    [Service(typeof(IEnvironmentOverridesControl), ServiceType.Regular, SupportedContainers.RaltaRix)]
    public partial class EnvironmentOverridesControl : TorrovioFocusableUserControl, IEnvironmentOverridesControl
    {
        public EnvironmentOverridesControl()
        {
            InitializeComponent();
        }
    }
}
