/*
 * Project kinds for Runtime 3, where Runtime is zero and so is the default value.
 */
namespace Torrovio.Updater.Models.Package
{
    internal enum Runtime3ProjectType
    {
        Runtime = 0,
        AgileDesktop = 1
    }
}
