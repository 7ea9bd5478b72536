using System;
using System.Collections.Generic;
using System.Diagnostics;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.ProjectOverview.Models
{
    /// <summary>
    /// Class that represents a block in the automation structure.
    /// </summary>
    [DebuggerDisplay("{InstanceName}, {OperationType}, {Description}")]
    public class OperationModel
    {
        /// <summary>
        /// Gets or sets an HTML representation of the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the operation type.
        /// </summary>
        public OperationType OperationType { get; set; }

        /// <summary>
        /// Gets the parameter prototypes of the ExecuteAutomation method by order.
        /// </summary>
        public List<MemberPrototype> MemberPrototypes { get; } = [];

        /// <summary>
        /// Gets the outputs of the block.
        /// </summary>
        public List<LinkOverviewModel> OutputLinks { get; } = [];

        /// <summary>
        /// Gets the inputs of the block.
        /// </summary>
        public List<LinkOverviewModel> InputLinks { get; } = [];

        /// <summary>
        /// Gets or sets the component identity of this instance.
        /// </summary>
        public ComponentIdentity InstanceId { get; set; }

        /// <summary>
        /// Gets or sets the type of this instance.
        /// </summary>
        public Type InstanceType { get; set; }

        /// <summary>
        /// Gets or sets the name of this instance.
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// Gets or sets the subautomation model, or <see langword="null" />, if this block doesn't call an automation, or its called automation isn't found.
        /// </summary>
        public AutomationOverviewModel AutomationOverviewModel { get; set; }

        /// <summary>
        /// Gets or sets the subautomation component identity, or <see langword="null" />, if this block doesn't call an automation.
        /// </summary>
        public ComponentIdentity AutomationId { get; set; }

        /// <summary>
        /// Gets or sets the component identity of the connectable instance.
        /// </summary>
        public ComponentIdentity ConnectableId { get; set; }

        /// <summary>
        /// Gets or sets the default values serialized, or <see langword="null" /> if no default values are defined.
        /// </summary>
        public string DefaultValues { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the default values are an unprotected sensitive data.
        /// </summary>
        public bool IsSensitive { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether this operation makes a decision.
        /// </summary>
        public bool MakesDecision { get; set; }

        /// <summary>
        /// Gets a value indicating whether this operation calls an automation.
        /// </summary>
        public bool CallsAutomation => !ComponentIdentity.IsNullOrEmpty(AutomationId);
    }
}
