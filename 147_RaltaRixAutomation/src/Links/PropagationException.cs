using System;

namespace RaltaRix.Automation.Links
{
	/// <summary>
	/// Thrown when a property link fails to carry a value from its source to its target.
	/// </summary>
	public class PropagationException : Exception
	{
		public PropagationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
