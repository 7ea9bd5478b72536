/*
 * Lists the project types for Runtime2 packages: runtime and agile desktop.
 */
namespace Torrovio.Updater.Models.Package
{
    internal enum Runtime2ProjectType
    {
        Runtime,
        AgileDesktop
    }
}
