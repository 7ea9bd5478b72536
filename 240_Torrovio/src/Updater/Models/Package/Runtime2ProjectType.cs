/*
 * Enumerates two project types: Runtime and AgileDesktop.
 */
namespace Torrovio.Updater.Models.Package
{
	internal enum Runtime2ProjectType
    {        
        Runtime,
        AgileDesktop
    }
}
