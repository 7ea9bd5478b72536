using System.Windows;
using System.Windows.Automation.Peers;

namespace Torrovio.Core.UI.Controls.AutomationPeers
{
    /// <summary>
    /// The automation peer of the product's windows where the window does not make its own
    /// (AutomationPeerExtensions.CanCreateAutomationPeers is false): a plain window peer.
    /// </summary>
    public class TorrovioWindowAutomationPeer : WindowAutomationPeer
    {
        public TorrovioWindowAutomationPeer(Window owner)
            : base(owner)
        {
        }
    }
}
