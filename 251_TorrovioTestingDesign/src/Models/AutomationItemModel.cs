/*
 * An automation node in the test explorer tree whose execution state, modified flag and copy
 * behaviour differ from a plain container. Its execution state normally comes from the container's
 * aggregate over its children, but a Canceling value stored locally overrides that aggregate. Its
 * modified flag combines a local flag with the flags of its direct children.
 */
using System;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Newtonsoft.Json;
using Torrovio.Testing.Models;
using System.Linq;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents an automation node 
    /// </summary>
    /// <seealso cref="Torrovio.Core.Shared.ViewModels.ModelBindableBase" /> <seealso cref="System.ICloneable" />
    public class AutomationItemModel : TestExplorerContainerItemModel, ICloneable
    {
        /// <summary>
        /// Separate from the base class's private state field. Only a stored Canceling value
        /// changes what the getter returns; any other value is stored and announced, but the getter
        /// still reports the aggregate.
        /// </summary>
        private ExecutionState mExecutionState = ExecutionState.Undetermined;
        private bool mIsModified;
        /// <summary>
        /// Gets a value indicating type of the node.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override TestExplorerItemType ItemType => TestExplorerItemType.Automation;

        /// <summary>
        /// Test case result model
        /// </summary>
        public AutomationTestCaseSet TestCaseSet { get; set; } = new AutomationTestCaseSet();

        /// <summary>
        /// Test case model - ExecutionState 
        /// </summary>
        public override ExecutionState ExecutionState
        {
            get
            {
                // Lets a cancel request show at once, before any child has reached Canceling.
                // Otherwise the container rule applies: for example, one Running child gives
                // Running.
                if (mExecutionState == ExecutionState.Canceling)
                {
                    return ExecutionState.Canceling;
                }
                return base.ExecutionState;
            }
            set
            {
                mExecutionState = value;
                RaisePropertyChanged(nameof(ExecutionState));
            }
        }

        /// <summary>
        /// Capture if node is modified or not.        
        /// </summary>        
        [JsonIgnore]
        public override bool IsModified
        {
            get
            { 
                // Only direct children are checked, so deeper changes reach this node only through
                // children that aggregate their own flags. The setter clears just the local flag,
                // so a modified child keeps this true.
                return mIsModified || Items.Any(item => item.IsModified);
            }
            set
            {
                mIsModified = value;
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>
        /// Clones the automation node
        /// </summary>
        public object Clone()
        {
            // The copy carries only Id and Name. Its test case set, children, parent and execution
            // state start fresh.
            var item = new AutomationItemModel()
            {
                Id = Id,
                Name = Name
            };

            return item;
        }
    }
}
