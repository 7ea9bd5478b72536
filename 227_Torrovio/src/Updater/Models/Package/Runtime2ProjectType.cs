/*
 * The members match Runtime3ProjectType one for one, and Runtime is the zero default.
 */
namespace Torrovio.Updater.Models.Package
{
    /// <summary>
    /// Runtime 2 project type to be installed.
    /// </summary>
    internal enum Runtime2ProjectType
    {
        Runtime = 0,
        AgileDesktop = 1
    }
}
