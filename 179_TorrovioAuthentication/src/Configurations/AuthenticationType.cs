namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// How a token or the credentials for a server are obtained.
    /// </summary>
    public enum AuthenticationType
    {
        Basic,
        Kerberos,
        Idp
    }
}
