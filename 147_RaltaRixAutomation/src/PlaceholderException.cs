using System;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Thrown when execution reaches a placeholder block that was never resolved to a component.
	/// </summary>
	public class PlaceholderException : Exception
	{
		public PlaceholderException(string message)
			: base(message)
		{
		}
	}
}
