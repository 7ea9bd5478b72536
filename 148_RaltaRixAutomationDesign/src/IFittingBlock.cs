/*
 * A fitting on a block: a display name, in and out ports with their members, a default member, the
 * actual text and a sensitivity flag. It also has decision ports, which can be listed or looked up
 * by decision value.
 */
using System.Collections.Generic;
using System.Reflection;

namespace RaltaRix.Automation.Design
{
    public interface IFittingBlock
    {
        string DisplayName { get; }
        IConnectionPort InPort { get; }
        IConnectionPort OutPort { get; }
        MemberInfo InMemberInfo { get; }
        MemberInfo OutMemberInfo { get; }
        MemberInfo DefaultMemberInfo { get; }
        string DefaultMemberName { get; }
        string ActualText { get; }
        bool IsSensitive { get; }
        IEnumerable<IDecisionEventPort> GetDecisionPorts();
        /// <summary>
        /// Returns the concrete DecisionEventPort, while GetDecisionPorts yields the interface
        /// type.
        /// </summary>
        DecisionEventPort GetDecisionPort(string decisionValue);
        
        void RefreshFitting();
    }
}
