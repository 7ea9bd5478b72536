/*
 * Two project kinds for Runtime3 packages, Runtime and AgileDesktop.
 */
namespace Torrovio.Updater.Models.Package
{
	internal enum Runtime3ProjectType
	{
		Runtime,
		AgileDesktop
	}
}
