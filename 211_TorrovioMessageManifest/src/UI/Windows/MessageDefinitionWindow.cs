/*
 * Registers this window as a UI-element service for Ribbon containers; its constructor only runs
 * InitializeComponent.
 */
using Torrovio.RaltaRix;

namespace Torrovio.MessageManifest.UI.Windows;

[Service(typeof(MessageDefinitionWindow), Torrovio.RaltaRix.ServiceType.UIElement, SupportedContainers.Ribbon)]
public partial class MessageDefinitionWindow : Torrovio.Core.UI.Controls.TorrovioWindow
{
    public MessageDefinitionWindow() { InitializeComponent(); }
}
