/*
 * Holds a set of reflection members that can be replaced wholesale or extended.
 */
using System.Reflection;

namespace RaltaRix.Automation
{
	public interface IChangeableMembers
	{
		void ReplaceMembers(MemberInfo[] memberInfos);
		void AddMembers(MemberInfo[] memberInfos);
		MemberInfo[] MemberInfos { get; }
	}
}
