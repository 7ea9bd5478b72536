/*
 * Code-behind for a window defined in XAML that derives from TorrovioWindow and is registered
 * under its own type for the DDI container.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Debugging.UI.Windows
{
    [Service(typeof(LookupTableEditorWindow), ServiceType.Service, SupportedContainers.DDI)]
    public partial class LookupTableEditorWindow : TorrovioWindow
    {
        public LookupTableEditorWindow() => InitializeComponent();

    }
}
