/*
 * Wraps the kind of change applied to the test explorer items so subscribers can react by action.
 * Any action value is accepted without validation.
 */
namespace Torrovio.Testing
{
    using System;

    /// <summary>
    /// Record information about the action that occurred in an item change.
    /// </summary>
    public class TestExplorerItemsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Reflect the action that caused the event.
        /// </summary>
        public NotifyItemsChangedAction Action { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestExplorerItemsChangedEventArgs"/> class.
        /// </summary>
        /// <param name="action">Action that changed the tests items.</param>
        public TestExplorerItemsChangedEventArgs(NotifyItemsChangedAction action)
        {
            // The action is fixed at construction because the property has no setter.
            this.Action = action;
        }
    }
}
