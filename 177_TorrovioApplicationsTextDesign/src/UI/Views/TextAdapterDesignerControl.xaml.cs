/*
 * Code-behind for a WPF user control that is registered through its Service attribute under the
 * ITextAdapterDesignerControl interface rather than its own class, and adds no logic beyond
 * loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Applications.Text.Design.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Text.Design.UI.Views
{
    [Service(typeof(ITextAdapterDesignerControl), ServiceType.AssemblyService,
        SupportedContainers.TorrovioStudio)]
    public partial class TextAdapterDesignerControl : TorrovioUserControl, ITextAdapterDesignerControl
    {
        public TextAdapterDesignerControl()
        {
            // Loads the XAML markup, so named child elements exist only after this call.
            this.InitializeComponent();
        }
    }
}
