/*
 * Project kinds for Runtime2 and Runtime3; both enums list the same members.
 */
namespace Torrovio.Updater.Models.Package
{
    internal enum Runtime2ProjectType
    {
        Runtime,
        AgileDesktop,
    }

    internal enum Runtime3ProjectType
    {
        Runtime,
        AgileDesktop,
    }
}
