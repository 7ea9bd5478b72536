/*
 * Carries the outcome of the credentials dialog: the entered user name, the password and whether
 * login succeeded.
 */
using System.Security;

namespace Torrovio.Credentials.UI.Models
{
    public class CredentialsResult
    {
        #region Binding Properties

        public string UserName { get; set; }
        public SecureString Password { get; set; }

        public bool IsSuccess { get; set; }

        #endregion
    }
}
