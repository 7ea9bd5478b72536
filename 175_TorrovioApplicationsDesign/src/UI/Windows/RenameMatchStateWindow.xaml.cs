/*
 * A Designer-only dialog built on TorrovioWindow and requested by its own class type, with layout
 * from XAML.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Windows
{
    [Service(typeof(RenameMatchStateWindow), ServiceType.View, SupportedContainers.Designer)]
    public partial class RenameMatchStateWindow : TorrovioWindow
    {
        public RenameMatchStateWindow()
        {
            // Loads the matching XAML layout.
            this.InitializeComponent();
        }
    }
}
