namespace Torrovio.Studio.UI.Windows;

using Torrovio.Core.UI.Controls.AutomationPeers;
using Torrovio.Core.UI.Extensions;
using Torrovio.Studio.UI.Controls;

public partial class StudioWindow : TelerikWindow
{
    /// <summary>
    /// Derives from TelerikWindow, unlike the TorrovioWindow dialogs, so it gets the Torrovio peer
    /// only via the override below.
    /// </summary>
    public StudioWindow()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Uses a TorrovioWindowAutomationPeer unless the window can create its own automation peers.
    /// </summary>
    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
    {
        if (this.CanCreateAutomationPeers())
        {
            return base.OnCreateAutomationPeer();
        }

        return new TorrovioWindowAutomationPeer(this);
    }
}
