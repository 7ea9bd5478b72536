/*
 * Project types known for runtime2 packages: Runtime or AgileDesktop.
 */
namespace Torrovio.Updater.Models.Package
{
    internal enum Runtime2ProjectType
    {
        Runtime,

        AgileDesktop,
    }
}
