/*
 * Resolves a type from its name with the same parameters as Type.GetType.
 */
using System;

namespace Torrovio.Core.AssemblyServices
{
    public interface ITypeLoaderService
    {
        Type GetType(string typeName, bool throwOnError = false, bool ignoreCase = false);
    }
}
