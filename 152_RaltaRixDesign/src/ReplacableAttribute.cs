using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Tells whether the instance behind a block of the type may be replaced by another instance.
	/// </summary>
	public class ReplacableAttribute : Attribute
	{
		public ReplacableAttribute(bool isReplacable)
		{
			IsReplacable = isReplacable;
		}

		public bool IsReplacable { get; }
	}
}
