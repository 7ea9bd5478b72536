/*
 * A leaf test-case node that wraps a TestCase object and forwards its status and sort order to it,
 * so the tree node and the stored test case never hold separate copies of those values. Changes
 * are announced for binding, and state refreshes are passed up to the parent node.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents a test case node
    /// </summary>
    /// <seealso cref="Torrovio.Core.Shared.ViewModels.ModelBindableBase" />
    /// <seealso cref="System.ICloneable" />
    public class TestCaseItemModel : TestExplorerItemModel, ICloneable
    {
        /// <summary>
        /// Gets a value indicating the type of the node.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override TestExplorerItemType ItemType => TestExplorerItemType.TestCase;

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public override ExecutionStatus ExecutionStatus
        {
            get
            {
                // Reads straight through to the wrapped TestCase, so this getter needs TestCase to
                // be set.
                return TestCase.ExecutionStatus;
            }

            set
            {
                // Writing the status changes the shared TestCase object, which any clone of this
                // node also references.
                TestCase.ExecutionStatus = value;
                RaisePropertyChanged(nameof(ExecutionStatus));
            }
        }
        
        /// <summary>
        /// Gets or sets the test case.
        /// </summary>
        /// <value>
        /// The test case.
        /// </value>
        public TestCase TestCase { get; set; }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        /// <value>
        /// The sort order.
        /// </value>
        public override int SortOrder
        {
            // Without a TestCase the order reads as 0. CompareTo treats 0 as unordered and falls
            // back to name order when both sides are 0.
            get { return TestCase?.SortOrder ?? 0; }

            set
            {
                // With no TestCase the value is discarded, but the change is still announced.
                if (TestCase != null)
                {
                    TestCase.SortOrder = value;
                }

                RaisePropertyChanged(nameof(SortOrder));
            }
        }

        /// <summary>
        /// Check if test result UI opened
        /// </summary>
        public bool ResultsViewActivated { get; set; }

        /// <summary>
        /// Gets or sets the UI AI generated test case.
        /// </summary>
        /// <value>
        /// FALSE: test case saved without AI generation
        /// TRUE: generated AI and shown to user, but not saved
        /// </value>
        public bool IsAIGenerated
        {
            get; set;
        } = false;


        /// <summary>
        /// Updates the state.
        /// </summary>
        /// <exclude />
        [ExcludeFromCodeCoverage]
        public override void UpdateState()
        {
            // Raises IsModified on this node, then asks the parent to refresh, because an
            // automation parent's IsModified includes its children's flags.
            base.UpdateState();
            Parent.UpdateState();
        }

        /// <summary>
        /// Clones the test case node
        /// </summary>
        public object Clone()
        {

            // The clone shares the same TestCase reference rather than copying it, and takes its
            // Id from that test case, so Id is null when there is no TestCase.
            return new TestCaseItemModel()
            {
                Name = Name,
                TestCase = TestCase,
                Id = TestCase?.TestCaseId
            };
        }
    }
}
