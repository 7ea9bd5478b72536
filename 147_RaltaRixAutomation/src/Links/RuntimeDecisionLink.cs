/*
 * A RuntimeLink that also carries a decision value string. Every other argument goes unchanged to
 * the base constructor, so fixup and validity work exactly as they do for a plain link.
 */
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation.Links
{
    public class RuntimeDecisionLink : RuntimeLink
    {
        public RuntimeDecisionLink(Automator automator, int partId, IConnectableHost sourceHost, ComponentIdentity sourceMemberId, MemberTypes sourceMemberType, string sourceMemberName, 
            IConnectableHost targetHost, ComponentIdentity targetMemberId, MemberTypes targetMemberType, string targetMemberName, bool sensitive, bool async, string logBefore, string logAfter, string decisionValue)
            : base(automator, partId, sourceHost, sourceMemberId, sourceMemberType, sourceMemberName, targetHost, targetMemberId, targetMemberType, targetMemberName, sensitive, async, logBefore, logAfter)
        {
            DecisionValue = decisionValue;
        }

        public string DecisionValue { get; }
    }
}
