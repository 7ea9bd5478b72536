using System.Reflection;

namespace RaltaRix.Design
{
	/// <summary>
	/// Names the member whose block the designer adds first when an instance of the type is dropped
	/// without member information.
	/// </summary>
	public class StartingMemberAttribute : DefaultConnectableMemberAttribute
	{
		public StartingMemberAttribute(string memberName, MemberTypes memberType) : base(memberName, memberType)
		{
		}
	}
}
