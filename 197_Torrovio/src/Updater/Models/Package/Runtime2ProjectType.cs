/*
 * Lists two project kinds, Runtime and AgileDesktop, under this Runtime2 name.
 */
namespace Torrovio.Updater.Models.Package;

internal enum Runtime2ProjectType
{
    Runtime,
    AgileDesktop,
}
