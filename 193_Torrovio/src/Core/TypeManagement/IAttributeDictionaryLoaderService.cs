using Torrovio.Core.Models;

namespace Torrovio.Core.TypeManagement;

/// <summary>
/// Provides functionality for loading attribute dictionary data.
/// </summary>
public interface IAttributeDictionaryLoaderService
{
    /// <summary>
    /// Gets the attribute dictionary model containing loaded attribute data.
    /// </summary>
    /// <returns>The attribute dictionary model, or null if an error occurred during loading.</returns>
    AttributeDictionaryModel GetModel();
}
