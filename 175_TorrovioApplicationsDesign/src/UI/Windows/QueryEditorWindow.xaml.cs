/*
 * A Designer-only dialog built on TorrovioWindow and requested by its own class type, with its
 * layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Windows
{
    [Service(typeof(QueryEditorWindow), ServiceType.View, SupportedContainers.Designer)]
    public partial class QueryEditorWindow : TorrovioWindow
    {
        public QueryEditorWindow()
        {
            // Loads the matching XAML layout.
            this.InitializeComponent();
        }
    }
}
