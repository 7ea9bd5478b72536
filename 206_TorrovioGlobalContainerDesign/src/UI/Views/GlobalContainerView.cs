/*
 * A Torrovio user control declared as the designer view for global container files and as a Studio
 * service. It sets no import support, unlike the asset variant.
 */
using Torrovio.Core;
using Torrovio.Core.UI.Controls;
using Torrovio.GlobalContainer.Design.Services;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.GlobalContainer.Design.UI.Views
{
    [DesignerView(50, ".pGlobals", KnownFileType.GlobalContainer, DragDropSupport = DragDropSupport.None, SupportsFindUsages = false)]
    [Service(typeof(GlobalContainerView), ServiceType.ViewToolbox, SupportedContainers.Studio)]
    public partial class GlobalContainerView : TorrovioUserControl
    {
		public GlobalContainerView()
        {
            // Builds the view from its XAML markup before any other use.
            InitializeComponent();
        }
    }
}
