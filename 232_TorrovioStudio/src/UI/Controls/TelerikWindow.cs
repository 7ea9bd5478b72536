using System.Windows;

namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// Base of the studio's main window. Unlike the TorrovioWindow dialogs it is a window of its own, which
    /// picks its automation peer itself (StudioWindow.OnCreateAutomationPeer).
    /// </summary>
    public class TelerikWindow : Window
    {
    }
}
