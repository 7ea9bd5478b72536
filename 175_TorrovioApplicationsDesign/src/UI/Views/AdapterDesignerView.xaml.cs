/*
 * The adapter designer view. Its DesignerView attribute binds it to the Adapter file type and
 * ".pApplication" and allows import. It also makes the view a container that holds assets plus
 * AdapterFunctions and AdapterScripts files, and it is offered only in the Designer.
 */
using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [DesignerView(300, ".pApplication", KnownFileType.Adapter, SupportsImport = true, IsContainer = true,
        ContainerSupportsAssets = true,
        ContainerSupportedFileTypes = new[] { KnownFileType.AdapterFunctions, KnownFileType.AdapterScripts })]
    [Service(typeof(AdapterDesignerView), ServiceType.View, SupportedContainers.Designer)]
    public partial class AdapterDesignerView : TorrovioUserControl
    {
        public AdapterDesignerView()
        {
            this.InitializeComponent();
        }
    }
}
