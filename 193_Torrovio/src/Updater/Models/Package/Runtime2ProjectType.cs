/*
 * Names the two project kinds that Runtime V2 packages support.
 */
namespace Torrovio.Updater.Models.Package;

/// <summary>
/// Package project types supported in Runtime V2.
/// </summary>
internal enum Runtime2ProjectType
{
    Runtime,
    AgileDesktop
}
