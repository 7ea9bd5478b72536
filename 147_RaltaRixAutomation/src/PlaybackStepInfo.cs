using RaltaRix.Design;

namespace RaltaRix.Automation
{
	/// <summary>
	/// What a link tells the playback logger about a step it carries out: the automation and the part
	/// (link) it belongs to, a description, and the session, thread and execution arguments it ran in.
	/// </summary>
	public class PlaybackStepInfo
	{
		public ComponentIdentity AutomationId { get; set; }

		public int PartId { get; set; }

		public string Description { get; set; }

		public string SessionId { get; set; }

		public int ThreadId { get; set; }

		public int ExecutionArgsHashCode { get; set; }
	}
}
