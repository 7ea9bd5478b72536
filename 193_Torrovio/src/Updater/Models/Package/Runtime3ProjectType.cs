/*
 * Names the two project kinds that Runtime V3 packages support.
 */
namespace Torrovio.Updater.Models.Package;

/// <summary>
/// Package project types supported in Runtime V3.
/// </summary>
internal enum Runtime3ProjectType
{
    Runtime,
    AgileDesktop
}
