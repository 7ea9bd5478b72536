#region
using RaltaRix.Design;

#endregion

namespace RaltaRix.Automation.Debugging;

/// <summary>
/// Service that manages the debugger's Run To... (Link|Block) feature
/// </summary>
public interface IRunToInterruptService
{
	/// <summary>
	/// Clears the run to link and host settings.
	/// </summary>
	void Clear();

	/// <summary>
	/// Sets the run to link settings.
	/// </summary>
	/// <param name="automationId">ComponentIdentity of the link's parent Automation.</param>
	/// <param name="linkPartId">Part id of the link.</param>
	void SetLink(ComponentIdentity automationId, int linkPartId);

	/// <summary>
	/// Sets the run to block settings.
	/// </summary>
	/// <param name="automationId">ComponentIdentity of the host's parent Automation.</param>
	/// <param name="hostId">ComponentIdentity of the host.</param>
	void SetBlock(ComponentIdentity automationId, ComponentIdentity hostId);

	/// <summary>
	/// Determines if a breakpoint should be fired at the provided link.
	/// </summary>
	/// <param name="automationId">ComponentIdentity of the link's parent Automation.</param>
	/// <param name="linkPartId">Part id of the link.</param>
	bool ShouldInterrupt(ComponentIdentity automationId, int linkPartId);
}
