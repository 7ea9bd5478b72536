/*
 * Lists two project kinds, Runtime and AgileDesktop, under this Runtime3 name.
 */
namespace Torrovio.Updater.Models.Package;

internal enum Runtime3ProjectType
{
    Runtime,
    AgileDesktop,
}
