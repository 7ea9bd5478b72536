using System;
using System.ComponentModel;
using System.Reflection;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// An entry of the list: a name and the component (or other value) and member it stands for.
	/// </summary>
	public class ListItem
	{
		private readonly string mText;
		private readonly object mValue;
		private readonly MemberInfo mMemberInfo;

		public ListItem(string text, object value, int imageIndex) : this(text, value, null, imageIndex)
		{
		}

		public ListItem(string text, object value, MemberInfo memberInfo, int imageIndex)
		{
			mText = text;
			mValue = value;
			mMemberInfo = memberInfo;
			ImageIndex = imageIndex;
		}

		public int ImageIndex { get; }

		/// <summary>Whether a period may step into the item: a member or a type has no children.</summary>
		public bool CanHaveChildren
		{
			get { return mMemberInfo == null && !(mValue is Type); }
		}

		public object Value
		{
			get { return mValue; }
		}

		public IComponent GetComponent()
		{
			return mValue as IComponent;
		}

		public MemberInfo GetMemberInfo()
		{
			return mMemberInfo;
		}

		public override string ToString()
		{
			return mText;
		}
	}
}
