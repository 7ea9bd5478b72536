/*
 * Contract for blocks that take a batch of reflected members through AddMembers.
 */
using System.Reflection;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IAddBlockMember
    {
        void AddMembers(MemberInfo[] memberInfos);
    }
}
