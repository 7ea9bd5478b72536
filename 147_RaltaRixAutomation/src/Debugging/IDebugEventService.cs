/*
 * Declares events that report when the Engine starts and when it shuts down.
 */
using System;

namespace RaltaRix.Automation.Debugging;

public interface IDebugEventService
{
	#region Events

	/// <summary>
	/// Event that fires when the Engine has started.
	/// </summary>
	event EventHandler EngineStarted;

	/// <summary>
	/// Event that fires when the Engine has shut down.
	/// </summary>
	event EventHandler EngineShutdown;

	#endregion
}
