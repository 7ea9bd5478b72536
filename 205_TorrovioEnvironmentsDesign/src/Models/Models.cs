/*
 * Holds view models for environment overrides. CombinedEnvironmentOverrideItemModel wraps one
 * EnvironmentOverride and records, in the Environments dictionary keyed by environment id, every
 * environment the override belongs to. Its constructor seeds that dictionary with one entry, and
 * AddEnvironment and RemoveEnvironment then rebuild EnvironmentName from all entries as a sorted,
 * comma-separated list. EditEnvironmentsItemModel is a bindable pair of an EnvironmentInformation
 * and a display name for it.
 */
#region Using Directives

using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.Linq;

using Torrovio.Core;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared.ViewModels;


#endregion

namespace Torrovio.Environments.Design.Models
{
    /// <summary>
    /// Model for a combined environment item for a view.
    /// </summary>
    public class CombinedEnvironmentOverrideItemModel : EnvironmentOverrideItemModel
    {
        /// <summary>
        /// Gets the list of environments that this override belongs to.
        /// </summary>
        public Dictionary<ComponentIdentity, string> Environments { get; } = [];
        #region Constructor
        /// <summary>
        /// Creates a new instance of <see cref="CombinedEnvironmentOverrideItemModel"/>.
        /// </summary>
        /// <param name="componentName">The name of the design component.</param>
        /// <param name="environmentOverride">The environment override.</param>
        /// <param name="environmentId">The id of the environment.</param>
        /// <param name="environmentName">The name of the environment.</param>
        /// <param name="parentDesignComponentName">The name of the parent design component.</param>
        /// <param name="parentComponentFileType">The file type of the parent design component.</param>
        public CombinedEnvironmentOverrideItemModel(string componentName,
                                                    EnvironmentOverride environmentOverride,
                                                    ComponentIdentity environmentId,
                                                    string environmentName,
                                                    string parentDesignComponentName,
                                                    KnownFileType parentComponentFileType)
        {
            // Every name check uses IsNullOrWhiteSpace, so a name of only spaces is rejected like
            // null. Each failure throws ArgumentNullException, even for a blank rather than null
            // string.
            if (string.IsNullOrWhiteSpace(componentName))
            {
                throw new ArgumentNullException(nameof(componentName));
            }

            // Checked before the later ParentId read, which dereferences environmentOverride.
            if (environmentOverride is null)
            {
                throw new ArgumentNullException(nameof(environmentOverride));
            }

            // The environment id becomes the dictionary key, so an empty id must never reach
            // Environments.Add.
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            if (string.IsNullOrWhiteSpace(environmentName))
            {
                throw new ArgumentNullException(nameof(environmentName));
            }

            if (string.IsNullOrWhiteSpace(parentDesignComponentName))
            {
                throw new ArgumentNullException(nameof(parentDesignComponentName));
            }

            // parentComponentFileType is the only argument stored without a check.
            ComponentName = componentName;
            EnvironmentOverride = environmentOverride;
            ParentDesignComponentName = parentDesignComponentName;
            EnvironmentId = environmentId;
            EnvironmentName = environmentName;
            // The starting entry means Environments is never empty straight after construction. A
            // later AddEnvironment with this same id is a duplicate key, and Dictionary.Add
            // throws.
            Environments.Add(environmentId, environmentName);

            // The parent identity comes from the override's own ComponentId, not from a separate
            // argument, so it always matches the component the override targets.
            ParentDesignComponentIdentity = environmentOverride.ComponentId.ParentId;
            ParentDesignComponentFileType = parentComponentFileType;
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Adds an environment to the list of environments that this override belongs to.
        /// </summary>
        /// <param name="environment">The environment to add.</param>
        public void AddEnvironment(EnvironmentInformation environment)
        {
            // The null check must come first, because the next line reads Id and Name from the
            // environment.
            if (environment is null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            // Delegates to the id/name overload, so both overloads share one set of checks and the
            // same name rebuild.
            AddEnvironment(environment.Id, environment.Name);
        }

        /// <summary>
        /// Adds an environment to the list of environments that this override belongs to.
        /// </summary>
        /// <param name="environmentId">The id of the environment.</param>
        /// <param name="environmentName">The name of the environment.</param>
        public void AddEnvironment(ComponentIdentity environmentId, string environmentName)
        {
            // These checks mirror the constructor, so every entry in Environments has a non-empty
            // id and a non-blank name.
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            if (string.IsNullOrWhiteSpace(environmentName))
            {
                throw new ArgumentNullException(nameof(environmentName));
            }

            // Dictionary.Add throws ArgumentException when the id is already a key. In that case
            // the name below is not rebuilt and the model stays unchanged.
            Environments.Add(environmentId, environmentName);

            // The joined name is ordered by name, not by insertion. Constructed with "Test" and
            // then given "Prod", EnvironmentName becomes "Prod, Test".
            EnvironmentName = string.Join(", ", Environments.Values.OrderBy(value => value));
        }

        /// <summary>
        /// Removes an environment from the list of environments that this override belongs to.
        /// </summary>
        /// <param name="environmentId">The id of the environment to remove.</param>
        public void RemoveEnvironment(ComponentIdentity environmentId)
        {
            // Only emptiness is checked; an id that is not in the dictionary is allowed.
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }

            // Dictionary.Remove returns false for an unknown id without throwing, so removing a
            // missing environment leaves Environments as it was.
            Environments.Remove(environmentId);

            // The name is rebuilt even when nothing was removed. Removing the last entry leaves
            // EnvironmentName as an empty string, because string.Join of no values yields "".
            EnvironmentName = string.Join(", ", Environments.Values.OrderBy(value => value));
        }
        #endregion
    }

    /// <summary>
    /// Model for the edit environment view item.
    /// </summary>
    public class EditEnvironmentsItemModel : ModelBindableBase
    {
        /// <summary>
        /// Gets or sets the environment information.
        /// </summary>
        public EnvironmentInformation EnvironmentInformation { get; set; }

        /// <summary>
        /// Gets or sets the display name for the environment (null or new).
        /// </summary>
        public string DisplayName { get; set; }
    }
}
