using System.Collections.Generic;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   Represents a service for interacting with match rules.
    /// </summary>
    public interface IExtendedTargetDesigner {
        /// <summary>
        ///   Evaluates if the designed <see cref="ITarget"/> has a UI for the specified <see cref="IMatchRule"/> type.
        /// </summary>
        /// <param name="matchRuleType">
        ///   The implementation type of the <see cref="IMatchRule"/> for which query is made.
        /// </param>
        /// <returns>
        ///   <see langword="true"/> if there is meta-deisgn UI for the <see cref="IMatchRule"/> designed in the associated 
        ///   <see cref="ITarget"/>, permitting edit of the <see cref="IMatchRule"/> at run-time.  Otherwise,
        ///   <see langword="false"/>.
        /// </returns>
        bool HasMatchRuleDesigner(System.Type matchRuleType);

        /// <summary>
        ///   Shows the meta-level UI for the specified match rule type, if any exists.
        /// </summary>
        /// <param name="matchRuleType">The implementation type of the <see cref="IMatchRule"/>.</param>
        /// <returns> The collection of objects representing selected match speicifications.  <see langword="null" /> is returned if the user cancels the UI operation.</returns>
        /// <remarks>
        ///   The return value will be passed to <see cref="CreateExtendedMatchRule"/> so as to be useful at design-time.
        /// </remarks>
        ICollection<object> ShowMatchRuleDesigner(System.Type matchRuleType);
        
        /// <summary>
        ///   Creates the specified match rule type.
        /// </summary>
        /// <param name="matchRuleType">
        ///   The implementation type of the <see cref="IMatchRule"/> to be instantiated.
        /// </param>
        /// <param name="matchRuleInfo">
        ///   The value provided from <see cref="ShowMatchRuleDesigner"/> as a result of the 
        ///   meta-level UI for the spefied type of match rule.
        /// </param>
        /// <returns>A disposable instance of the <see cref="IMatchRule"/>.</returns>
        IMatchRule CreateExtendedMatchRule(System.Type matchRuleType, object matchRuleInfo);
    }
}
