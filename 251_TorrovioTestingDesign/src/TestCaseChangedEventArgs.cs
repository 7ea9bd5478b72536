using RaltaRix.Design;
using System;

namespace Torrovio.Testing.Design
{
    /// <summary>
    /// <see cref="EventArgs"/> instance provided to <see cref="TestExplorerItemAdorner.TestCaseChanged"/>.
    /// </summary>
    public class TestCaseChangedEventArgs : EventArgs
    {
        /// <summary>
        /// <see cref="ComponentIdentity"/> of an automation which <see cref="TestCaseItemModel"/> belongs to.
        /// </summary>
        public ComponentIdentity AutomationId { get; set; }

        /// <summary>
        /// <see cref="ComponentIdentity"/> of a <see cref="TestCaseItemModel"/>.
        /// </summary>
        public ComponentIdentity TestCaseId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCaseChangedEventArgs"/> class.
        /// </summary>
        /// <param name="automationId">
        /// <see cref="ComponentIdentity"/> of an automation which <see cref="TestCaseItemModel"/> belongs to.
        /// </param>
        /// <param name="testCaseId">
        /// <see cref="ComponentIdentity"/> of a <see cref="TestCaseItemModel"/>.
        /// </param>
        public TestCaseChangedEventArgs(ComponentIdentity automationId, ComponentIdentity testCaseId)
        {
            // Both identities are checked before either is assigned. An empty identity is rejected
            // like a null one, and both cases throw ArgumentNullException.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (ComponentIdentity.IsNullOrEmpty(testCaseId))
            {
                throw new ArgumentNullException(nameof(testCaseId));
            }

            // The setters are public, so the non-empty rule holds only at construction. Later
            // assignments are not checked.
            AutomationId = automationId;
            TestCaseId = testCaseId;
        }
    }
}
