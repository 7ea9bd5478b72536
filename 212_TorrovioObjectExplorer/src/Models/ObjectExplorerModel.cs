/*
 * Holds the explorer tree for one open compound component: its id, its file type and its top-level
 * categories, which the collection keeps sorted by category type.
 */
using System.Diagnostics;
using Torrovio.Core;
using Torrovio.Studio.Shared.Collections;
using RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Models;

[DebuggerDisplay("{FileType}, {DesignComponentId}, Count = {Categories.Count}")]
public class ObjectExplorerModel
{
    #region Constructors

    public ObjectExplorerModel(ComponentIdentity id, KnownFileType fileType)
    {
        // The id is required, and the private setters keep id and file type fixed after
        // construction.
        if (ComponentIdentity.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        this.DesignComponentId = id;
        this.FileType = fileType;
    }

    #endregion

    #region Properties

    /// <summary>
    ///     Gets the component id of the coumpound component.
    /// </summary>
    public ComponentIdentity DesignComponentId { get; private set; }

    /// <summary>
    ///     Gets the file type of the compound component.
    /// </summary>
    public KnownFileType FileType { get; private set; }

    /// <summary>
    ///     Gets all categories models.
    /// </summary>
    public SortedObservableCollection<ObjectExplorerCategoryModel> Categories { get; } = new();

    #endregion
}
