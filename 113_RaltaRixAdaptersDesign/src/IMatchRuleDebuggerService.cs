using System;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///  Provides UI-related services for the MatchRule Debugger.
    /// </summary>
    public interface IMatchRuleDebuggerService {

        /// <summary>
        /// Initializes the MatchRuleDebuggerService with the specified IAdapter.
        /// </summary>
        /// <param name="adapter">The adapter to which debugging support is being added.</param>
        /// <remarks>
        /// This actually causes the VS_IDE to show the Debugger
        /// form.  Calling this method multiple times has no effect.
        /// </remarks>
        void Initialize(IAdapter adapter);

        /// <summary>
        /// Gets the currently selected control on the primary panel (or null).
        /// </summary>
        IControl SelectedControl { get; }

        /// <summary>        
        /// Gets or sets the selected target.
        /// </summary>
        /// <value>The selected target.</value>
        ITarget SelectedTarget { get; set; }

        /// <summary>
        /// Unlike the read-only SelectedControl, this can be set by callers. The two may refer to
        /// different controls.
        /// </summary>
        IControl AlternateSelectedControl { get; set; }

        /// <summary>
        /// Forces the MatchRuleDebuggerService to Refresh
        /// matching on MatchRules.
        /// </summary>
        /// <remarks>
        /// Causes Match enqueueing to occur on all registered MatchRules for the current selected control.
        /// </remarks>
        void RefreshMatching();

        /// <summary>
        /// Occurs when the SelectedTarget has changed.
        /// </summary>
        event EventHandler SelectedTargetChanged;
    }
}
