/*
 * Resolves a type by name, throwing on failure if asked, and splits a friendly name into type and
 * assembly names.
 */
using System;

namespace Torrovio.Shared.Remoting.Services
{
    public interface ITypeResolver
    {
        Type ResolveType(string typeName, bool throwError);
        void SplitTypeResolutionFriendlyName(string typeResolutionFriendlyName, out string typeName, out string assemblyName);
    }
}
