/*
 * One package version upload, identified by a Guid transaction id. The binary and config files are
 * uploaded within it, and it is closed by Commit or Abort.
 */
using System;

namespace RaltaRix.Server
{
    public interface IPackageUploadTransaction
    {
        string PackageId { get; }
        string PackageName { get; }
        Guid TransactionId { get; }
        string VersionString { get; }

        /// <summary>
        /// Upload methods report failure through an out exception and an out message as well as the
        /// bool result.
        /// </summary>
        bool UploadPackageVersion(byte[] packageBinary, out Exception exception, out string errorMessage);
        bool UploadConfig(string configFileName, string configName, string configXml, out Exception exception, out string errorMessage);
        bool Abort();
        bool Commit();
    }
}
