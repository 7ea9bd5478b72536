namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Disconnect message to inform the <see cref="Torrovio.Remoting.Common.ITorrovioRemotingServer"/> that the ExternalHost has disconnected.
    /// </summary>
    public class DisconnectMessage : BaseConnectMessage
    {
    }
}
