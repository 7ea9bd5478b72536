/*
 * Marks package encryption or signing as Generated or Custom, as used by IPackageAssignment's
 * nullable status properties.
 */
namespace RaltaRix.Server
{
    public enum PackageSecurityType
    {
        Generated,
        Custom
    }
}
