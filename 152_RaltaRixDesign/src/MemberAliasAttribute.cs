using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// The name a member is shown under in place of its own name.
	/// </summary>
	public class MemberAliasAttribute : Attribute
	{
		public MemberAliasAttribute(string aliasName)
		{
			AliasName = aliasName;
		}

		public string AliasName { get; }
	}
}
