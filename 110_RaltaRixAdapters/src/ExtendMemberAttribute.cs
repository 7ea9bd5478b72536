/*
 * Marks methods, properties and events to be exposed as extender members; the optional name
 * replaces the member's own name when it is not null.
 */
using System;

namespace RaltaRix.Adapters
{
	[AttributeUsage(AttributeTargets.Method|AttributeTargets.Property|AttributeTargets.Event)]
	public class ExtendMemberAttribute : Attribute
	{
		public ExtendMemberAttribute() 
		{
			// A null name tells ExtenderHelper to fall back to the reflected member's own name.
			mMemberName = null;
		}

		public ExtendMemberAttribute(string name) 
		{
			mMemberName = name;
		}

		public string MemberName
		{
			get { return mMemberName; }
			set { mMemberName = value; }
		}

		/// <summary>
		/// Field mMemberName
		/// </summary>
		private string mMemberName;

	}
}
