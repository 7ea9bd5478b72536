using System;
using System.Drawing;

namespace RaltaRix.Design;

/// <summary>
/// Handles design time resources.
/// </summary>
public interface IDesignComponentResources : IDisposable
{
    /// <summary>
    /// Raised when the resource file is changed.
    /// </summary>
    event EventHandler FileChanged;

    /// <summary>
    /// Raised when a resource is changed.
    /// </summary>
    event ResourceChangedEventHandler ResourceChanged;

    /// <summary>
    /// Gets the resource data associated with the named resource.
    /// </summary>
    /// <param name="resourceName">Name of the resource.</param>
    byte[] this[string resourceName] { get; }

    /// <summary>
    /// Adds the resource object to resource collection.
    /// </summary>
    /// <param name="resourceName">The name of the resource.</param>
    /// <param name="value">The value of the resource.</param>
    bool Add(string resourceName, object value);

    /// <summary>
    /// Adds the Image to the resources list.
    /// </summary>
    /// <param name="resourceName">The name of the resource.</param>
    /// <param name="value">Image to add to resources.</param>
    bool Add(string resourceName, Image value);

    /// <summary>
    /// Removes the resource from the VDR file.
    /// </summary>
    /// <param name="resourceName">The name of the resource to remove.</param>
    bool Remove(string resourceName);

    /// <summary>
    /// Clears all resources resources from the resource file before saving.
    /// </summary>
    void Clear();

    /// <summary>
    /// Saves the resource file.
    /// </summary>
    void Save();
}
