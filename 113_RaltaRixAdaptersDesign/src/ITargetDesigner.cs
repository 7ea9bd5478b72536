using System;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    /// This interface defines methods that must be implemented by the designer that the 
    /// CD runtime uses to run the project.
    /// </summary>
    public interface ITargetDesigner : IDesigner {
        /// <summary>
        /// Creates the control.
        /// </summary>
        /// <param name="name">The name.</param>
        IControl CreateControl(string name);

        /// <summary>
        /// Creates the control.
        /// </summary>
        IControl InvokeCreateControl();

        Type GetControlType();
        bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption);
        bool CreateLegacyMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption);
        void ClearControlMatchRules(IMatchControl control);
        /// <summary>
        /// The verb is found by its display text, so changing that text changes what this lookup
        /// returns.
        /// </summary>
        DesignerVerb GetDesignerVerb(string displayText);
        string UpdateUniqueName(string baseName);
        
        /// <summary>
        /// A container holding a substitute for this target may return a different designer for it
        /// from GetDesigner.
        /// </summary>
        ITarget Target { get; }
    }
}
