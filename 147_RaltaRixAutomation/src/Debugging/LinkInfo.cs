/*
 * Immutable description of one link at a debug stop: the automation that contains it, whether it
 * is an event link, its part ID, and the hash code of the execution args it ran with. The
 * constructor's linkPartId becomes PartId.
 */
using RaltaRix.Design;

namespace RaltaRix.Automation.Debugging
{
	public class LinkInfo
	{
		#region Public Properties
		/// <summary>
		/// Gets AutomationId of automation containing this link.
		/// </summary>
		public ComponentIdentity AutomationId { get; }

		/// <summary>
		/// Gets IsEventLink.
		/// </summary>
		public bool IsEventLink { get; }

		/// <summary>
		/// Gets PartId.
		/// </summary>
		public int PartId { get; }

		public int ExecutionArgsHashCode { get; }
		#endregion

		public LinkInfo(ComponentIdentity automationId, bool isEventLink, int linkPartId, int executionArgsHashCode)
		{
			this.AutomationId = automationId;
			this.IsEventLink = isEventLink;
			this.PartId = linkPartId;
			this.ExecutionArgsHashCode = executionArgsHashCode;
		}
	}
}
