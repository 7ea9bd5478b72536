using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Environments.Design.UI.Views
{
    [DesignerView(60u, ".pOverrides", KnownFileType.EnvironmentOverrides, XmlDesignerFile = false, DragDropSupport = DragDropSupport.None, SupportsFindUsages = false)]
    [Service(typeof(EnvironmentOverridesView), ServiceType.Regular, SupportedContainers.RaltaRix)]
    public partial class EnvironmentOverridesView : TorrovioUserControl
    {
        public EnvironmentOverridesView()
        {
            InitializeComponent();
        }
    }
}
