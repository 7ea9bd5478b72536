/*
 * Holds the input and output parameter test data for one automation, keyed by an identity fixed at
 * construction. The two sorted collections start empty and can be replaced, but the identity
 * cannot change after creation.
 */
using System;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Design.Models;


namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents TestAutomationDataModel object
    /// </summary>
    public class TestAutomationDataModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestAutomationDataModel"/> class.
        /// </summary>
        /// <param name="id">Component identity</param>
        /// <exception cref="ArgumentNullException"></exception>
        public TestAutomationDataModel(ComponentIdentity id)
        {
            // Null and empty identities are both rejected, so every instance refers to a non-empty
            // automation identity. The exception type is ArgumentNullException even for an empty
            // value.
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            AutomationId = id;
        }

        /// <summary>
        /// gets Automation Identity
        /// </summary>
        public ComponentIdentity AutomationId { get; }
        /// <summary>
        /// gets or sets Output parameters
        /// </summary>
        public SortedObservableCollection<ParamTestData> OutputParameters { get; set; } = new SortedObservableCollection<ParamTestData>();
        /// <summary>
        /// gets or sets Input parameters
        /// </summary>
        public SortedObservableCollection<ParamTestData> InputParameters { get; set; } = new SortedObservableCollection<ParamTestData>();
    }
}
