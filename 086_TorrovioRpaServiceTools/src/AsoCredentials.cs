using System;
using System.Collections.ObjectModel;
using System.Security;

namespace Torrovio.RpaService.Tools
{
    /// <summary>
    /// One group of assisted sign-on credentials: the domain, user name and password shared by the
    /// applications of the group, and when the password was last changed.
    /// </summary>
    public class AsoCredentials
    {
        /// <summary>
        /// The group name; an application entered without a group gives its own key.
        /// </summary>
        public string Name { get; set; }

        public string Domain { get; set; }

        public string UserName { get; set; }

        public SecureString Password { get; set; }

        /// <summary>
        /// The applications that sign on with these credentials.
        /// </summary>
        public Collection<CredentialApplication> Applications { get; set; } = new Collection<CredentialApplication>();

        public DateTime DatePasswordChanged { get; set; }
    }
}
