using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Attribute that can be applied to types to indicate into which group the type should be placed.
	/// </summary>
	/// <remarks>
	///     Not every type implements this attribute.  This is okay, when things don't implement this attribute they are automatically placed by the object grouper.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class ObjectExplorerGroupMemberAttribute : Attribute
	{
		// Constructors
		public ObjectExplorerGroupMemberAttribute(ObjectExplorerGroupName groupName)
		{
			// A type carries one group membership. Because the attribute is inherited, a derived
			// class falls into its base class's group unless it declares its own.
			mGroupName = groupName;
		}

		// Properties
		public ObjectExplorerGroupName GroupName
		{
			get
			{ return mGroupName; }
		}

		// Fields
		private readonly ObjectExplorerGroupName mGroupName;
	}
}
