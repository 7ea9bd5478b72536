/*
 * Declares a window registered as a transient service for the Studio container, with its layout
 * defined in XAML.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.RASL.Design.Recording.UI.Windows
{
    [Torrovio.RaltaRix.Service(typeof(RecordingListWindow), ServiceType.Transient, SupportedContainers.Studio)]
    public partial class RecordingListWindow : TorrovioWindow
    {
        public RecordingListWindow()
        {
            // Builds the controls declared in this window's XAML markup.
            InitializeComponent();
        }
    }
}
