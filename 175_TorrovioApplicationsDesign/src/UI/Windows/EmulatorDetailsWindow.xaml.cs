/*
 * Code-behind for a WPF window whose only behaviour is building its XAML-declared content when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Windows
{
    [Service(typeof(EmulatorDetailsWindow),ServiceType.Prototype,SupportedContainers.Design)]
    public partial class EmulatorDetailsWindow : TorrovioWindow
    {
        public EmulatorDetailsWindow()
        {
            // Named XAML elements are assigned only once this has run.
            InitializeComponent();
        }
    }
}
