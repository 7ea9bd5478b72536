/*
 * Code-behind for a playback user control defined in XAML, registered under its own type for the
 * DDI container.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows.Controls;

namespace Torrovio.Studio.Debugging.UI.Controls
{
    [Service(typeof(PlaybackControl), ServiceType.Service, SupportedContainers.DDI)]
    public partial class PlaybackControl : TorrovioUserControl
    {
        public PlaybackControl() => InitializeComponent();
    }
}
