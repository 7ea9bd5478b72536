/*
 * Cached model listing service assembly entries; the list starts empty and is filled in place.
 */
using Torrovio.Core.Models;
using System.Collections.Generic;

namespace Torrovio.Core.ServiceManagement.Models;

public class ServiceLibrary : ProductCacheModel
{
    public List<ServiceAssemblyEntry> AssemblyEntries { get; } = [];
}
