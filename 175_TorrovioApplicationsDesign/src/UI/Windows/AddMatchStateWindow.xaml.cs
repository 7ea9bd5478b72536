/*
 * Code-behind for a WPF window with no logic of its own; constructing it only builds the layout
 * declared in its XAML.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Windows
{
    /// <summary>
    /// Interaction logic for AddMatchStateWindow.xaml
    /// </summary>
    [Service(typeof(AddMatchStateWindow),ServiceType.Prototype,SupportedContainers.Design)]
    public partial class AddMatchStateWindow : TorrovioWindow
    {
        public AddMatchStateWindow()
        {
            // Creates the controls defined in the markup.
            InitializeComponent();
        }
    }
}
