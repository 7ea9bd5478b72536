/*
 * Lists the authentication schemes a server connection can use: None, Basic, Kerberos or Idp.
 */
namespace RaltaRix.Server.Configuration
{
    public enum AuthenticationType
    {
        None,
        Basic,
        Kerberos,
        Idp
    }
}
