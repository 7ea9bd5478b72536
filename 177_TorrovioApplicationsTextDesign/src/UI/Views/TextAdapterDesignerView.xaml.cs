/*
 * Code-behind for a WPF user control whose DesignerView attribute ties it to
 * KnownFileType.TextAdapter with import enabled, marks it as a container that accepts assets and
 * FlowAction and Branch files, and registers it under its own type.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.Core;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Text.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for TextAdapterDesignerView.xaml
    /// </summary>
    [Service(typeof(TextAdapterDesignerView), ServiceType.AssemblyService, SupportedContainers.TorrovioStudio)]
    [DesignerView(350, ".pTextApplication", KnownFileType.TextAdapter, SupportsImport = true, IsContainer = true, ContainerSupportsAssets = true, ContainerSupportedFileTypes = new[] { KnownFileType.FlowAction, KnownFileType.Branch })]
    public partial class TextAdapterDesignerView : TorrovioUserControl
    {
        public TextAdapterDesignerView()
        {
            // Any logic must follow this call, once the XAML elements exist.
            this.InitializeComponent();
        }
    }
}
