/*
 * Declares resolving an assembly name to an Assembly.
 */
using System.Reflection;

namespace Torrovio.RaltaRix.Services
{
    public interface IPublicAssemblyResolver
	{
		Assembly ResolveAssembly( AssemblyName assemblyName);
	}
}
