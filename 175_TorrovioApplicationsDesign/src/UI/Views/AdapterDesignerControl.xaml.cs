/*
 * A WPF user control offered to the service lookup under the IAdapterDesignerControl contract, in
 * both the Designer and Studio containers, with its content defined in its XAML.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Views
{
    [Service(typeof(IAdapterDesignerControl), ServiceType.View, SupportedContainers.Designer | SupportedContainers.Studio)]
    public partial class AdapterDesignerControl : TorrovioUserControl, IAdapterDesignerControl
    {
        public AdapterDesignerControl()
        {
            // Loads the matching XAML layout.
            this.InitializeComponent();
        }
    }
}
