using System;
using System.Reflection;

namespace RaltaRix.Design
{
	/// <summary>
	/// Names the member of a connectable type that the designer connects to by default.
	/// </summary>
	public class DefaultConnectableMemberAttribute : Attribute
	{
		public DefaultConnectableMemberAttribute(string memberName, MemberTypes memberType)
		{
			MemberName = memberName;
			MemberType = memberType;
		}

		/// <summary>
		/// The name of the member.
		/// </summary>
		public string MemberName { get; }

		/// <summary>
		/// The kind of the member (property, method, event ...).
		/// </summary>
		public MemberTypes MemberType { get; }
	}
}
