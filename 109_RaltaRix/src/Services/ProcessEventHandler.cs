namespace RaltaRix.Services
{
	/// <summary>
	/// Delegate for process events with ProcessEventArgs. It is distinct from
	/// RaltaRix.Server.Events.ProcessEventHandler, which takes IProcessEventArgs.
	/// </summary>
	public delegate void ProcessEventHandler(object sender, ProcessEventArgs args);
}
