/*
 * A focusable Torrovio user control that is registered twice as a Studio service, once under
 * IGlobalContainerControl and once under IAssetGlobalContainerControl, so one control type answers
 * requests for either interface.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.GlobalContainer.Design.Services;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.GlobalContainer.Design.UI.Views
{
    [Service(typeof(IGlobalContainerControl), ServiceType.ViewToolbox, SupportedContainers.Studio)]
    [Service(typeof(IAssetGlobalContainerControl), ServiceType.ViewToolbox, SupportedContainers.Studio)]
    public partial class GlobalContainerControl : TorrovioFocusableUserControl, IGlobalContainerControl, IAssetGlobalContainerControl
    {
        public GlobalContainerControl()
        {
            // Loads the XAML-defined layout; nothing else runs at construction.
            InitializeComponent();
        }
    }
}
