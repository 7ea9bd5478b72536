/*
 * Defines the StepMode values and the contract of a debugger core for automations. The core
 * attaches and detaches, pauses, resumes and steps through actions, and runs to a chosen link or
 * block. Events announce attach, detach, pause, resume and status changes, and the properties
 * expose the current state for callers to check before acting.
 */
#region
using System;
#endregion
namespace RaltaRix.Automation.Debugging;
#region StepMode enum

/// <summary>
/// Debugging step modes
/// </summary>
public enum StepMode
{
	/// <summary>
	/// Default mode
	/// </summary>
	None,

	/// <summary>
	/// Step over debugging
	/// </summary>
	Step,

	/// <summary>
	/// Step into debugging
	/// </summary>
	StepInto,

	/// <summary>
	/// Step out debugging
	/// </summary>
	StepOut
}

#endregion

/// <summary>
/// Provides fundamental debugging services for Automations. Do not likely need
/// access to this service.
/// </summary>
public interface IDebuggerCore
{
	#region Events

	/// <summary>
	/// Occurs when the debugger has been detached from a session.
	/// </summary>
	event EventHandler Detached;

	/// <summary>
	/// Occurs when a debug session has been paused.
	/// </summary>
	event EventHandler Paused;

	/// <summary>
	/// Occurs when a debug session has been resumed.
	/// </summary>
	event EventHandler Resumed;

	/// <summary>
	/// Occurs when the debugger has been attached to a debug session.
	/// </summary>
	event EventHandler Attached;

	/// <summary>
	/// Occurs when the debug status has changed.
	/// </summary>
	event EventHandler<DebugStatusEventArgs> StatusChanged;

	#endregion

	#region Properties

	/// <summary>
	/// StepBack is declared on every implementation, so callers check this flag before offering or
	/// calling it.
	/// </summary>
	bool StepBackSupported { get; }

	bool IsAttached { get; }

	/// <summary>
	/// IsPaused is the state that Pause and Resume change, and the Paused and Resumed events
	/// announce.
	/// </summary>
	bool IsPaused { get; }

	/// <summary>
	/// Read this together with IsPaused, because it names the thread held at the current pause.
	/// </summary>
	int PausedThreadId { get; }

	/// <summary>
	/// The current DebugStatus, whose changes are announced through StatusChanged.
	/// </summary>
	DebugStatus Status { get; }

	#endregion

	#region Methods

	/// <summary>
	/// Resume the debug session.
	/// </summary>
	void Resume();

	/// <summary>
	/// Step into the next Automation action.
	/// </summary>
	void Step();

	/// <summary>
	/// Step into Automation actions.
	/// </summary>
	void StepInto();

	/// <summary>
	/// Step out of the current Automation actions.
	/// </summary>
	void StepOut();

	/// <summary>
	/// Step back into list of Automation actions that we previously stepped over.
	/// </summary>
	void StepBack();

	/// <summary>
	/// Pause the current session.
	/// </summary>
	void Pause();

	/// <summary>
	/// Attach to Automations that fire in this application.
	/// </summary>
	void Attach();

	/// <summary>
	/// Detach from the debug session.
	/// </summary>
	void Detach();

	/// <summary>
	/// Pauses automations prior to the provided identity.
	/// </summary>
	void RunToLink(string automationId, int linkPartId);

	/// <summary>
	/// Pauses automations prior to the provided identity.
	/// </summary>
	void RunToBlock(string automationId, string hostId);

	#endregion
}
