/*
 * Code-behind for a window that carries no logic of its own: the constructor only loads the markup
 * compiled from the matching XAML file.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.UI.Windows
{
    /// <summary>
    /// Interaction logic for EventsSelectionEditorWindow.xaml
    /// </summary>
    [Service(typeof(EventsSelectionEditorWindow),ServiceType.Prototype,SupportedContainers.Design)]
    public partial class EventsSelectionEditorWindow : TorrovioWindow
    {
        public EventsSelectionEditorWindow()
        {
            InitializeComponent();
        }
    }
}
