/*
 * Base for project, folder and automation nodes whose execution state and status are computed from
 * their direct children rather than stored. Only the getters are overridden, so the inherited
 * setters still store into the base fields, but those stored values are never read here.
 */
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Collections;
using System.Linq;
using Torrovio.Studio.Shared.Extensions;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents container-based node
    /// </summary>
    /// <seealso cref="Torrovio.Core.Shared.ViewModels.BindableBase" />
    public class TestExplorerContainerItemModel: TestExplorerItemModel
    {
        /// <summary>
        /// Gets aggregated state value.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public override ExecutionState ExecutionState
        {
            get
            {
                // A node with no children has nothing to aggregate, so it reports Undetermined.
                if(Items.Count == 0)
                {
                    return ExecutionState.Undetermined;
                }
                
                // Canceling takes precedence over Running: children that are Running and Canceling
                // give Canceling, and children that are all idle give Undetermined.
                if(Items.Any(x => x.ExecutionState == ExecutionState.Canceling))
                {
                    return ExecutionState.Canceling;
                }
                else if (Items.Any(x => x.ExecutionState == ExecutionState.Running))
                {
                    return ExecutionState.Running;
                }

                return ExecutionState.Undetermined;
            }
        }
        /// <summary>
        /// Gets aggregated status value.
        /// </summary>
        /// <value>
        /// The Test case execution status value.
        /// </value>
        public override ExecutionStatus ExecutionStatus
        {
            get
            {
                // Status is decided only once some child has passed or failed, and a single Fail
                // wins. For example, Pass, Undetermined and Fail give Fail, while Pass and
                // Undetermined give Pass.
                if (Items.Any(x => x.ExecutionStatus.In(ExecutionStatus.Pass, ExecutionStatus.Fail)))
                {
                    return Items.Any(x => x.ExecutionStatus == ExecutionStatus.Fail) ? ExecutionStatus.Fail : ExecutionStatus.Pass;
                }
                return ExecutionStatus.Undetermined;
            }
        }
    }
}
