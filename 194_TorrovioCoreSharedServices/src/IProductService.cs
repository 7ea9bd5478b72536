/*
 * Reports version information: the .NET version, product versions keyed by name, optionally with
 * required products, and browser versions.
 */
using System.Collections.Generic;

namespace Torrovio.Core.Shared.Services
{
    public interface IProductService
    {
        System.Version GetDotNetVersion();

        IReadOnlyDictionary<string, System.Version> GetProductVersions(bool includeRequiredProducts);

        IReadOnlyDictionary<string, System.Version> GetBrowserVersions();
    }
}
