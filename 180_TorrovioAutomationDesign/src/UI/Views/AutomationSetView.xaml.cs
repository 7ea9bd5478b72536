/*
 * Loads its XAML and nothing else; the attributes register the view as a design service and as the
 * importable container designer for automation set files, which may hold automation files, code
 * files and assets.
 */
using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Automation.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for AutomationSetView.xaml
    /// </summary>
    [DesignerView(400, ".pAutomationSet", KnownFileType.AutomationSet, SupportsImport = true, IsContainer = true, ContainerSupportedFileTypes = new KnownFileType[] { KnownFileType.Automation, KnownFileType.Code }, ContainerSupportsAssets = true)]
    [Service(typeof(AutomationSetView), ServiceType.Design, SupportedContainers.Pag)]
    public partial class AutomationSetView : TorrovioUserControl
    {
        public AutomationSetView()
        {
            this.InitializeComponent();
        }
    }
}
