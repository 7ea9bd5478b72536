/*
 * Wraps Type.GetType and rejects null or empty names first, so an empty name throws even when
 * throwOnError is false.
 */
using System;
using Torrovio.RaltaRix;

namespace Torrovio.Core.AssemblyServices
{
    [Service(typeof(ITypeLoaderService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Studio)]
    public class TypeLoaderService : ITypeLoaderService
    {
        public Type GetType(string typeName, bool throwOnError = false, bool ignoreCase = false)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }
            // An unqualified name is searched only in the calling assembly and the core library.
            return Type.GetType(typeName, throwOnError, ignoreCase);
        }
    }
}
