using System.Security;
using Torrovio.Authentication.Tokens;

namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// What a request authenticates with: a token, or a user name and password.
    /// </summary>
    public class AuthenticationOptions
    {
        public AuthenticationOptions(SecureString username, SecureString password)
        {
            Username = username;
            Password = password;
        }

        public AuthenticationOptions(AuthenticationToken token)
        {
            Token = token;
        }

        public SecureString Username { get; }

        public SecureString Password { get; }

        public AuthenticationToken Token { get; }

        /// <summary>
        /// Whether requests carry the token (else the user name and password).
        /// </summary>
        public bool UseToken => Token != null;
    }
}
