using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.Core.UI.Support;
using Torrovio.Debugger;
using Torrovio.RaltaRix;
using Torrovio.Studio.Debugging.UI.Support;
using Torrovio.Studio.Utilities;

namespace Torrovio.Studio.Debugging.UI.Windows
{
    [Service(typeof(LookupTableEditorWindow), ServiceType.Service, SupportedContainers.DDI)]
    public partial class LookupTableEditorWindow : TorrovioWindow
    {
        public LookupTableEditorWindow() => InitializeComponent();

    }
}
