using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Marks a member that runs without a context key. Without an argument the member is contextless.
	/// </summary>
	public class ContextlessAttribute : Attribute
	{
		public ContextlessAttribute() : this(true)
		{
		}

		public ContextlessAttribute(bool contextless)
		{
			Contextless = contextless;
		}

		public bool Contextless { get; }
	}
}
