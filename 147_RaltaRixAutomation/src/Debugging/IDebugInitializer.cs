namespace RaltaRix.Automation.Debugging
{
	/// <summary>
	/// The service a container starts at startup to hand the breakpoints to the debugging UI.
	/// </summary>
	public interface IDebugInitializer
	{
	}
}
