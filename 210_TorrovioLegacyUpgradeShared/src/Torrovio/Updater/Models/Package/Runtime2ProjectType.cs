/*
 * Runtime takes the implicit value 0 and AgileDesktop takes 1.
 */
namespace Torrovio.Updater.Models.Package
{
    /// <summary>
    /// Types of Runtime 2 web projects.
    /// </summary>
    internal enum Runtime2ProjectType
    {
        Runtime,
        AgileDesktop
    }
}
