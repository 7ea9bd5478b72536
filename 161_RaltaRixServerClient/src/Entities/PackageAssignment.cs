/*
 * Holds one package assignment: the package and configuration IDs and names, deployment level,
 * version string, studio version, server type and the encryption and signing status. Most
 * properties are virtual so a server-specific subclass can attach its own JSON names.
 */
using Newtonsoft.Json;
using Torrovio.RaltaRix.Configuration;
using System;

namespace RaltaRix.Server.Client.Entities
{
    public class PackageAssignment : IPackageAssignment
    {
        #region Constructors

        public PackageAssignment()
        {
        }

        #endregion

        #region Properties

        public virtual string PackageId { get; set; }

        public virtual string PackageName{ get; set; }

        public virtual string ConfigurationId{ get; set; }

        public virtual string ConfigurationName{ get; set; }

        public virtual string PackageDeploymentLevel { get; set; }

        /// <summary>
        /// Not virtual; the RobotManager subclass sets it in its constructor.
        /// </summary>
        public ServerType Server { get; set; }

        public virtual string VersionString { get; set; }

        public virtual Version StudioVersion { get; set; }

        public virtual PackageSecurityType? PackageVersionEncryptionStatus { get; set; }

        public virtual PackageSecurityType? PackageVersionSignedStatus { get; set; }

        #endregion
    }
}
