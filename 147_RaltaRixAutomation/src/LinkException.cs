/*
 * Exception raised when an EventLink fails, recording the identity of the component involved and
 * the id of the link part where it failed. It refuses a null or empty identity, so every instance
 * names a component.
 */
using System;

using RaltaRix.Design;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Represents the exception that is thrown when a <see cref="Links.EventLink"/> fails.
	/// </summary>
	public class LinkException : Exception
	{
		/// <summary>
		/// Gets the <see cref="ComponentIdentity"/> of the component that threw the LinkException. 
		/// </summary>
		public ComponentIdentity AutomationId { get; }

		/// <summary>
		/// Gets the link part Id in which the LinkException was thrown.
		/// </summary>
		public int LinkPartId { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LinkException"/> class.
		/// </summary>
		/// <param name="message">The message about why this exception is thrown.</param>
		/// <param name="automationId">The id of the component that threw the LinkException.</param> 
		/// <param name="linkPartId">The id of the link part that threw this exception.</param>
		/// <param name="innerException">if != null, the inner exception that triggered this one.</param>
		public LinkException(string message, ComponentIdentity automationId, int linkPartId, Exception? innerException) : base(message, innerException)
		{
			// The check runs after the base constructor, so an invalid identity throws
			// ArgumentNullException instead of producing a LinkException; innerException may be
			// null.
			if (ComponentIdentity.IsNullOrEmpty(automationId))
				throw new ArgumentNullException(nameof(automationId));

			AutomationId = automationId;
			LinkPartId = linkPartId;
		}
	}
}
