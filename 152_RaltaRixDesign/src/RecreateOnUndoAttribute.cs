using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Tells the undo engine that an instance of the type is to be destroyed and created anew from its
	/// serialized state on undo, instead of having its properties restored in place.
	/// </summary>
	public class RecreateOnUndoAttribute : Attribute
	{
		public RecreateOnUndoAttribute(bool recreate)
		{
			Recreate = recreate;
		}

		public bool Recreate { get; }
	}
}
