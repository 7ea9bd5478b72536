namespace RaltaRix.Server
{
    public enum ConnectionManagerStatus
    {
        Unknown = -1,
        Disconnected = 0,
        Connected = 1,
        CredentialError = 2,
        ConnectionError = 4,
    }
}
