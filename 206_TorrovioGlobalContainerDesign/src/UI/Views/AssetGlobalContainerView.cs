/*
 * A WPF view for asset global container files, declared through attributes as a designer view and
 * Studio service. Unlike the plain global container view, its attribute enables import support.
 */
using Torrovio.Core;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.GlobalContainer.Design.UI.Views
{
    [DesignerView(55, ".pAssetGlobals", KnownFileType.AssetGlobalContainer, SupportsImport = true, DragDropSupport = DragDropSupport.None, SupportsFindUsages = false)]
    [Service(typeof(AssetGlobalContainerView), ServiceType.ViewToolbox, SupportedContainers.Studio)]
    public partial class AssetGlobalContainerView : UserControl
    {
        public AssetGlobalContainerView()
        {
            // Builds the control's content from its XAML markup; the class has no other
            // code-behind logic.
            InitializeComponent();
        }
    }
}
