/*
 * Lists the project types for Runtime3 packages: runtime and agile desktop.
 */
namespace Torrovio.Updater.Models.Package
{
    internal enum Runtime3ProjectType
    {
        Runtime,
        AgileDesktop
    }
}
