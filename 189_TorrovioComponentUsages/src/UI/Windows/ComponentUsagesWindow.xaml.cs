/*
 * WPF window based on TorrovioWindow whose content is defined entirely in its XAML markup, with no
 * code-behind logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Component.Usages.UI.Windows
{
    [ExcludeFromCodeCoverage]
    [Service(typeof(ComponentUsagesWindow), ServiceType.Form, SupportedContainers.WPF)]
    public partial class ComponentUsagesWindow : TorrovioWindow
    {
        public ComponentUsagesWindow()
        {
            // Builds the controls declared in the XAML, so any code that touches those controls
            // must run after this call.
            this.InitializeComponent();
        }
    }
}
