using System.Security;

namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// User name and password (basic), or user name only (Kerberos).
    /// </summary>
    public class BasicConfiguration : AuthenticationConfiguration
    {
        public SecureString UserName { get; set; }

        public SecureString Password { get; set; }
    }
}
