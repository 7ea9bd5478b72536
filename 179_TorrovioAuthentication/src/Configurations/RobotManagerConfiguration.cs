using System.Collections.Generic;

namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// Robot Manager sign-in with a client certificate; <see cref="IdpConfiguration.ClientId"/> is the operator.
    /// </summary>
    public abstract class RobotManagerConfiguration : IdpConfiguration
    {
        /// <summary>
        /// Subject name the certificate is found by.
        /// </summary>
        public string CertificateIdentifier { get; set; }

        /// <summary>
        /// A <see cref="System.Security.Cryptography.X509Certificates.StoreName"/> name.
        /// </summary>
        public string CertificateStoreName { get; set; }

        /// <summary>
        /// A <see cref="System.Security.Cryptography.X509Certificates.StoreLocation"/> name.
        /// </summary>
        public string CertificateStoreLocation { get; set; }

        public bool AllowInvalidCertificates { get; set; }
    }

    /// <summary>
    /// An unattended robot, registered by a registration operator.
    /// </summary>
    public class UnattendedRobotConfiguration : RobotManagerConfiguration
    {
        public string RegistrationOperatorId { get; set; }
    }

    /// <summary>
    /// An attended robot, with the details of its user.
    /// </summary>
    public class AttendedRobotConfiguration : RobotManagerConfiguration
    {
        public string FullName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Position { get; set; }

        public string PhoneNumber { get; set; }

        public string EmailAddress { get; set; }

        public List<string> Groups { get; set; } = new();
    }
}
