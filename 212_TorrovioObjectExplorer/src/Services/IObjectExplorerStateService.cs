/*
 * Defines a contract that captures an object explorer model's expansion and filter state through
 * Save, exposes it as State, and reapplies it through Restore.
 */
using Torrovio.ObjectExplorer.Models;
using System.Collections.Generic;

namespace Torrovio.ObjectExplorer.Services
{
    /// <summary>
    /// State is read-only here, and Save and Restore take the target model as a parameter instead
    /// of holding it.
    /// </summary>
    public interface IObjectExplorerStateService
    {
        /// <summary>
        /// Returns simplified list of object explorer state
        /// </summary>
        ICollection<ObjectExplorerComponentStateModel> State { get; }

        /// <summary>
        /// Saves off current expanded/collapsed state of object explorer items as well as current filter settings
        /// </summary>
        void Save(ObjectExplorerModel model);

        /// <summary>
        /// Restores object explorer items to their last save expanded/collaspsed state as well current filter settings
        /// </summary>
        void Restore(ObjectExplorerModel model);
    }
}
