using System;
using System.Reflection;

namespace RaltaRix.Design
{
	/// <summary>
	/// A block the designer adds next to the first block of a type: either a member of the type or a
	/// comment, placed at an offset from a corner of the first block. A type may carry several.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class SupportingMemberAttribute : Attribute
	{
		/// <summary>
		/// A supporting block for the member <paramref name="memberName"/>.
		/// </summary>
		public SupportingMemberAttribute(string memberName, MemberTypes memberType, OffsetStartingPoint startingPoint, int offsetX, int offsetY)
		{
			MemberName = memberName;
			MemberType = memberType;
			StartingPoint = startingPoint;
			OffsetX = offsetX;
			OffsetY = offsetY;
		}

		/// <summary>
		/// A supporting comment with the text <paramref name="comment"/>.
		/// </summary>
		public SupportingMemberAttribute(OffsetStartingPoint startingPoint, int offsetX, int offsetY, string comment)
		{
			StartingPoint = startingPoint;
			OffsetX = offsetX;
			OffsetY = offsetY;
			Comment = comment;
			IsComment = true;
		}

		public string MemberName { get; }

		public MemberTypes MemberType { get; }

		/// <summary>
		/// The corner of the first block the offset starts from.
		/// </summary>
		public OffsetStartingPoint StartingPoint { get; }

		public int OffsetX { get; }

		public int OffsetY { get; }

		/// <summary>
		/// The text of a supporting comment.
		/// </summary>
		public string Comment { get; }

		/// <summary>
		/// True if the supporting block is a comment rather than a member.
		/// </summary>
		public bool IsComment { get; }
	}
}
