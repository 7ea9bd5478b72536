using System;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// The exception that is thrown when a saved automation link cannot be read (a PartID, From or To is missing).
	/// </summary>
	[Serializable]
	public class InvalidAutomationLinkException : InvalidLinkException
	{
		public InvalidAutomationLinkException(string message) : base(message)
		{
		}
	}
}
