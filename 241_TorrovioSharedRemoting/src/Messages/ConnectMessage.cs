namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Connect message to get the clientId from ExternalHost to connect to the <see cref="Torrovio.Remoting.Common.ITorrovioRemotingServer"/>.
    /// </summary>
    public class ConnectMessage : BaseConnectMessage
    {
    }
}
