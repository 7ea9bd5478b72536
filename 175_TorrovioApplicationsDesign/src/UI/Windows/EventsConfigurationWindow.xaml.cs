/*
 * Code-behind that only constructs a TorrovioWindow subclass and loads its markup, so any
 * behaviour comes from the XAML or the base class.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Windows
{
    /// <summary>
    /// Interaction logic for EventsConfigurationWindow.xaml
    /// </summary>
    [Service(typeof(EventsConfigurationWindow),ServiceType.Prototype,SupportedContainers.Design)]
    public partial class EventsConfigurationWindow : TorrovioWindow
    {
        public EventsConfigurationWindow()
        {
            InitializeComponent();
        }
    }
}
