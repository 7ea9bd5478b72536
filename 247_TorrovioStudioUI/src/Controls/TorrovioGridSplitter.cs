/*
 * A GridSplitter that turns on RdpSessionSupport for itself when constructed and, as an
 * IRdpSessionAwareControl, exposes a settable RdpRemoteDisconnect flag.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Behaviors;
using System.Windows.Controls;

namespace Torrovio.Studio.UI.Controls
{
    public class TorrovioGridSplitter : GridSplitter, IRdpSessionAwareControl
    {
        public bool RdpRemoteDisconnect { get; set; }

        public TorrovioGridSplitter()
        {
            RdpSessionSupport.SetEnabled(this, true);
        }
    }
}
