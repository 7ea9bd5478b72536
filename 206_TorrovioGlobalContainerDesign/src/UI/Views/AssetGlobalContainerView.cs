using Torrovio.Core;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.GlobalContainer.Design.UI.Views
{
    [DesignerView(55, ".pAssetGlobals", KnownFileType.Connectors, SupportsImport = true, DragDropSupport = DragDropSupport.Disabled, SupportsFindUsages = false)]
    [Service(typeof(AssetGlobalContainerView), ServiceType.ViewToolbox, SupportedContainers.Studio)]
    public partial class AssetGlobalContainerView : UserControl
    {
        public AssetGlobalContainerView()
        {
            InitializeComponent();
        }
    }
}
