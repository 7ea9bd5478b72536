/*
 * Mutable record for one end of a link: identifying data set at construction, plus the MemberInfo
 * and MemberOwner that fixup resolves later.
 */
using System.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation.Links
{
    public class RuntimePortInfo
    {
        public IConnectableHost ConnectableHost { get; set; }

        public ComponentIdentity MemberId { get; set; }

        public string MemberName { get; set; }

        public MemberInfo MemberInfo { get; set; }

        public object MemberOwner { get; set; }

        public MemberTypes MemberType { get; set; }

        public RuntimeLink RuntimeLink { get; set; }
    }
}
