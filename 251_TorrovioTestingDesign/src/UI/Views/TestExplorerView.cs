/*
 * Declares a singleton designer view for test explorer files with the ".pUnitTests" extension,
 * shown as a folder-like container of adapter files.
 */
namespace Torrovio.Testing.Design.UI.Views;

using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

[Service(typeof(TestExplorerView), ServiceType.Singleton, SupportedContainers.EnterpriseUtility)]
[DesignerView(45u, ".pUnitTests", KnownFileType.TestExplorer, IsContainer = true, ContainerSupportedFileTypes = [KnownFileType.Adapter], SupportsFindUsages = false, SupportsUnitTests = false, ContainerBehavesAsFolder = true)]
public partial class TestExplorerView : TorrovioUserControl
{
    public TestExplorerView()
    {
        // Builds this partial control's generated layout before the control is used.
        InitializeComponent();
    }
}
