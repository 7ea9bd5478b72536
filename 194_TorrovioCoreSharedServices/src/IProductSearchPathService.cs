/*
 * Declares lookups for product locations: the path of a product and of the application,
 * search-path and reference collections optionally narrowed by a dependent product, and single
 * files picked as the latest one or by a System.Version.
 */
using System.Collections.Generic;

namespace Torrovio.Core.Shared.Services
{
    public interface IProductSearchPathService
    {
        bool RequiresResolution(string productName);

        string GetProductPath(string productName);

        string GetApplicationPath();

        /// <summary>
        /// The includeCache flag selects whether cache locations belong in the returned search
        /// path.
        /// </summary>
        ICollection<string> GetSearchPath(string productName, string dependentProduct, bool includeCache);

        ICollection<string> GetSearchPath(string productName, bool includeCache);

        ICollection<string> GetReferences(string productName, string dependentProduct, string assemblyName);

        ICollection<string> GetReferences(string productName, string assemblyName);

        string GetLatestFile(string productName, string fileName);

        string GetLatestFile(string productName, string[] subFolders, string fileName);

        string GetFile(string productName, string fileName, System.Version version);
    }
}
