/*
 * A package assigned to a client: configuration id and name, package id and name, version string,
 * studio version, target server and deployment level.
 */
using System;

using Torrovio.RaltaRix.Configuration;

namespace RaltaRix.Server
{
    public interface IPackageAssignment
    {
        /// <summary>
        /// Only ConfigurationId and the two security statuses are settable; all other members are
        /// read-only.
        /// </summary>
        string ConfigurationId { get; set; }
        string ConfigurationName { get; }
        string PackageId { get; }
        string VersionString { get; }
        Version StudioVersion { get; }
        string PackageName { get; }
        ServerType Server { get; }
        string PackageDeploymentLevel { get; }
        /// <summary>
        /// The encryption and signing statuses are nullable, so each is Generated, Custom or null.
        /// </summary>
        PackageSecurityType? PackageVersionEncryptionStatus { get; set; }
        PackageSecurityType? PackageVersionSignedStatus { get; set; }
    }
}
