using System;

using RaltaRix.Utils;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   A service for providing and controlling  the <see cref="IMatchRule"/> information used
    ///   in the design-environment.
    /// </summary>
    public interface IMatchRuleConfigurationService {
        /// <summary>
        ///   Gets an ordered <see cref="IMatchRuleTypeEntry"/> array of match rules supported by
        ///   the <see cref="ITarget"/> queried in the locally suported <see cref="IExtendedTargetDesigner">IExtendedTargetDesigner</see>.  
        /// </summary>
        /// <param name="target">The ITarget whose supported MatchRuleTypeEntries are returned.</param>
        /// <returns>
        ///   The array of <see cref="IMatchRuleTypeEntry"/> descriptors that support the specified
        ///   <see cref="ITarget"/>, preserving the appropriate precedence by order of array indices.
        /// </returns>
        IMatchRuleTypeEntry[] GetSupportedMatchRules(ITarget target);
        
        /// <summary>
        ///   Gets an ordered <see cref="IMatchRuleTypeEntry"/> array of match rules supported by
        ///   the <see cref="Type"/> queried in the locally suported <see cref="IExtendedTargetDesigner">IExtendedTargetDesigner</see>.  
        /// </summary>
        /// <param name="targetType">The Type whose supported MatchRuleTypeEntries are returned.</param>
        /// <returns>
        ///   The array of <see cref="IMatchRuleTypeEntry"/> descriptors that support the specified
        ///   <see cref="Type"/>, preserving the appropriate precedence by order of array indices.
        /// </returns>
        IMatchRuleTypeEntry[] GetSupportedMatchRules(Type targetType);
    }
}
