/*
 * Connection states reported by the connection manager. Unknown is -1, so the enum's default value
 * of 0 is Disconnected.
 */
namespace RaltaRix.Server
{
    public enum ConnectionManagerStatus
    {
        Unknown = -1,
        Disconnected = 0,
        Connected = 1,
        CredentialsError = 2,
        SettingsUpdatedConnectionLost = 3,
        ConnectionError = 4,
        WorkOffline = 5,
    }
}
