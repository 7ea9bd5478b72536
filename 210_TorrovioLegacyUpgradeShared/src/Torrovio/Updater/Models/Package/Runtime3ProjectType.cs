/*
 * Has the same members and values as Runtime2ProjectType, but is a separate type.
 */
namespace Torrovio.Updater.Models.Package
{
    /// <summary>
    /// Types of Runtime 3 web projects.
    /// </summary>
    internal enum Runtime3ProjectType
    {
        Runtime,
        AgileDesktop
    }
}
