/*
 * Holds one credential read from a store, with its password as a SecureString that the owner
 * releases through Dispose.
 */
using System;
using System.Security;

namespace Torrovio.RpaService.Common
{
    public class CredentialInfo : IDisposable
    {
        public string Domain { get; set; }

        public string UserName { get; set; }

        public SecureString Password { get; set; }

        public string Workgroup { get; set; }

        public string RobotIndex { get; set; }

        /// <summary>
        /// Disposes the password and nulls the text fields so the instance no longer holds the
        /// values.
        /// </summary>
        public void Dispose()
        {
            if (Password != null)
            {
                Password.Dispose();
            }

            Domain = null;
            UserName = null;
            Workgroup = null;
            RobotIndex = null;
        }
    }
}
