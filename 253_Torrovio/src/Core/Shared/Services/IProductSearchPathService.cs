using System.Collections.Generic;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Interface for classes that resolve referenced assemblies (and types).
    /// Moved here from Torrovio.Updater to allow sharing with Torrovio.Tlb.Interop.
    /// It channels calls to AssemblyResolver.Instance.
    /// </summary>
    public interface IProductSearchPathService
    {
        /// <summary>
        /// Checks whether a product needs to be resolved. Subfolders that should be searched are set inside AssemblyResolver.
        /// </summary>
        /// <param name="productName">Product to be resolved.</param>
        /// <returns>True if the product is resolved.</returns>
        bool RequiresResolution(string productName);
        
        /// <summary>
        /// Returns directory for specified product.
        /// </summary>
        /// <param name="productName">Product for which directory is generated.</param>
        /// <returns>Directory for the specified product.</returns>
        string GetProductPath(string productName);

        /// <summary>
        /// Returns the application (ie: client) path, if one has been set.
        /// </summary>
        /// <returns>Application path.</returns>
        string GetApplicationPath();

        /// <summary>
        /// Generates proper AppDomain search path based on given parameters. 
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="dependentProduct">The dependent product.</param>
        /// <param name="includeCache">Add latest version cached assemblies path or not.</param>
        /// <returns>Directories that will be set as value to AppDomain.AppendPrivatePath.</returns>
        ICollection<string> GetSearchPath(string productName, string dependentProduct, bool includeCache);

        /// <summary>
        /// Generates proper AppDomain search path based on given parameters. 
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="includeCache">Add latest version cached assemblies path or not.</param>
        /// <returns>Directories that will be set as value to AppDomain.AppendPrivatePath.</returns>
        ICollection<string> GetSearchPath(string productName, bool includeCache);

        /// <summary>
        /// Resolves references for productName and assemblyName.
        /// </summary>
        /// <param name="productName">Product to be resolved.</param>
        /// <param name="dependentProduct">The product which depends on product being resolved.</param>
        /// <param name="assemblyName">Assembly to be resolved its referenced assemblies.</param>
        /// <returns>List of reference file paths.</returns>
        ICollection<string> GetReferences(string productName, string dependentProduct, string assemblyName);

        /// <summary>
        /// Resolves references for productName and assemblyName.
        /// </summary>
        /// <param name="productName">Product to be resolved.</param>
        /// <param name="assemblyName">Assembly to be resolved its referenced assemblies.</param>
        /// <returns>List of reference file paths.</returns>
        ICollection<string> GetReferences(string productName, string assemblyName);

        /// <summary>
        /// Get the most updated version of the specified product file.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>Full path of the file, if it is found, otherwise null.</returns>
        string GetLatestFile(string productName, string fileName);

        /// <summary>
        /// Get the most updated version of the specified product file, from specified list of sub-folders.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="subFolders">The sub folders.</param>
        /// <param name="fileName">The file name.</param>
        /// <returns>Full path of file.</returns>
        string GetLatestFile(string productName, string[] subFolders, string fileName);

        /// <summary>
        /// Gets the specified product file which is related to a specific product version.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="version">The product version.</param>
        /// <returns></returns>
        string GetFile(string productName, string fileName, System.Version version);
    }
}
