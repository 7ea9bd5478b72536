/*
 * Names the cache assembly file and the resource entry from which ContainerLoader.GetLibrary reads
 * the serialized service library, so the library need not be rebuilt by scanning assemblies.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Core.ServiceManagement
{
    [ExcludeFromCodeCoverage]
    public static class ResourceCachesConsts
    {
        public static readonly string CACHE_PROJECT = "Torrovio.Caches";

        public static readonly string CACHE_DLL = $"{CACHE_PROJECT}.dll";

        public static readonly string RESOURCE_FILE_NAME = $"Caches";

        public static readonly string SERVICE_LIBRARY_RESOURCE = "ServiceLibraryJson";
    }
}
