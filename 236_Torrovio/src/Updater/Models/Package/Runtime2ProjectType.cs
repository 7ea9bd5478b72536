/*
 * Lists the two project kinds of Runtime 2 packages: runtime and Agile Desktop.
 */
namespace Torrovio.Updater.Models.Package
{
    internal enum Runtime2ProjectType
    {
        Runtime,
        AgileDesktop
    }
}
