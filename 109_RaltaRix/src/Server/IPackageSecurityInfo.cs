/*
 * Contract exposing a settable package assignment and two key strings.
 */
namespace RaltaRix.Server
{
    public interface IPackageSecurityInfo
    {
        IPackageAssignment PackageAssignment { get; set; }
        string SignatureKey { get; set; }
        string DecryptionKey { get; set; }
    }
}
