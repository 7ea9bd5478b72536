/*
 * Declares the same two members, Runtime and AgileDesktop, as a separate enum.
 */
namespace Torrovio.Updater.Models.Package
{
	internal enum Runtime3ProjectType
    {        
        Runtime,
        AgileDesktop
    }
}
