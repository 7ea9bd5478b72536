/*
 * Holds the description of one link between two ports, built once in the constructor. Each port
 * gets its own RuntimePortInfo holding its host, member id, member type and member name.
 * MemberInfo and MemberOwner stay unset until fixup fills them in.
 */
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation.Links
{
    public class RuntimeLink
    {
        #region Constructors

        public RuntimeLink(Automator automator, int partId, 
            IConnectableHost sourceHost, ComponentIdentity sourceMemberId, MemberTypes sourceMemberType, string sourceMemberName, 
            IConnectableHost targetHost, ComponentIdentity targetMemberId, MemberTypes targetMemberType, string targetMemberName, 
            bool sensitive, bool async, string logBefore, string logAfter)
        {
            Automator = automator;
            PartId = partId;
            // The port's RuntimeLink back-reference is not set here.
            SourcePortInfo = new RuntimePortInfo()
            {
                ConnectableHost = sourceHost,
                MemberId = sourceMemberId,
                MemberType = sourceMemberType,
                MemberName = sourceMemberName
            };

            TargetPortInfo = new RuntimePortInfo()
            {
                ConnectableHost = targetHost,
                MemberId = targetMemberId,
                MemberType = targetMemberType,
                MemberName = targetMemberName
            };

            Sensitive = sensitive;
            Asynchronous = async;
            // PropertyLink reads the Length of both log strings, so they have to be non-null; an
            // empty string means no trace.
            LogBeforeExecution = logBefore;
            LogAfterExecution = logAfter;
        }
        #endregion

        public Automator Automator { get; }

        public RuntimePortInfo SourcePortInfo { get; }

        public RuntimePortInfo TargetPortInfo { get; }

        public bool Sensitive { get; }

        public bool Asynchronous { get; }

        public string LogBeforeExecution { get; }

        public string LogAfterExecution { get; }

        public int PartId { get; }

        /// <summary>
        /// True only once both ports hold a resolved MemberInfo; Fixup uses this to skip links that
        /// are already resolved.
        /// </summary>
        public bool IsValid => SourcePortInfo?.MemberInfo != null && TargetPortInfo?.MemberInfo != null;
    }
}
