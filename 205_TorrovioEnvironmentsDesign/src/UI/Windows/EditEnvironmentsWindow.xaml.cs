using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Environments.Design.UI.Windows
{
    [Service(typeof(EditEnvironmentsWindow), ServiceType.Regular, SupportedContainers.RaltaRix)]
    public partial class EditEnvironmentsWindow : TorrovioWindow
    {
        public EditEnvironmentsWindow()
        {
            InitializeComponent();
        }
    }
}
