/*
 * Same registration as the definition window: a Ribbon-hosted UI-element service whose constructor
 * only calls InitializeComponent.
 */
using Torrovio.RaltaRix;

namespace Torrovio.MessageManifest.UI.Windows;

[Service(typeof(MessageManifestWindow), Torrovio.RaltaRix.ServiceType.UIElement, SupportedContainers.Ribbon)]
public partial class MessageManifestWindow : Torrovio.Core.UI.Controls.TorrovioWindow
{
    public MessageManifestWindow() { InitializeComponent(); }
}
