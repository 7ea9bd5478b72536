using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Tells whether an instance of the type is removed together with its last block.
	/// </summary>
	public class RemoveWithBlockAttribute : Attribute
	{
		public RemoveWithBlockAttribute(bool remove)
		{
			Remove = remove;
		}

		public bool Remove { get; }
	}
}
