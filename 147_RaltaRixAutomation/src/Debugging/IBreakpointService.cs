/*
 * Declares the contract for tracking breakpoints, each keyed by an automation's ComponentIdentity
 * and a link part id. It offers add, remove, enable, disable and query operations, along with
 * events that report single changes and bulk changes. Save persists the breakpoint data.
 */
#region
using System;
using System.Collections.Generic;
using RaltaRix.Design;
#endregion
namespace RaltaRix.Automation.Debugging;

public interface IBreakpointService
{
	#region Events

	/// <summary>
	/// Invoked when a break point is added.
	/// </summary>
	event BreakpointEventHandler BreakpointAdded;

	/// <summary>
	/// Invoked when a break point is removed.
	/// </summary>
	event BreakpointEventHandler BreakpointRemoved;

	/// <summary>
	/// Invoked when a break point is enabled.
	/// </summary>
	event BreakpointEventHandler BreakpointEnabled;

	/// <summary>
	/// Invoked when a break point is disabled.
	/// </summary>
	event BreakpointEventHandler BreakpointDisabled;

	/// <summary>
	/// Invoked when break points are added.
	/// </summary>
	event EventHandler BreakpointsAdded;

	/// <summary>
	/// Invoked when break points are removed.
	/// </summary>
	event EventHandler BreakpointsRemoved;

	#endregion

	#region Methods

	/// <summary>
	/// A breakpoint is addressed by the pair of automation identity and link part id, and enabled
	/// sets its initial state.
	/// </summary>
	void AddBreakpoint(ComponentIdentity automationId, int linkPartId, bool enabled);
	void RemoveBreakpoint(ComponentIdentity automationId, int linkPartId);

	/// <summary>
	/// Removes all breakpoints of the given automation.
	/// </summary>
	void RemoveBreakpoints(ComponentIdentity automationId);

	/// <summary>
	/// Enable, disable and toggle find the breakpoint by the same automation and link pair used by
	/// AddBreakpoint.
	/// </summary>
	void EnableBreakpoint(ComponentIdentity automationId, int linkPartId);
	void DisableBreakpoint(ComponentIdentity automationId, int linkPartId);
	void ToggleBreakpoint(ComponentIdentity automationId, int linkPartId);
	void EnableAllBreakpoints();
	void DisableAllBreakpoints();

	/// <summary>
	/// Removes all the break points.
	/// </summary>
	void RemoveAllBreakpoints();

	int GetBreakpointCount();

	/// <summary>
	/// GetBreakpoints returns a lazy enumerable for one automation, while GetAllBreakpoints returns
	/// a collection with a count.
	/// </summary>
	IEnumerable<BreakpointInfo> GetBreakpoints(ComponentIdentity automationId);
	ICollection<BreakpointInfo> GetAllBreakpoints();
	/// <summary>
	/// The result is nullable, so callers must handle the case where no breakpoint matches the
	/// pair.
	/// </summary>
	BreakpointInfo? GetBreakpoint(ComponentIdentity automationId, int linkPartId);

	/// <summary>
	/// Saves the breakpoint data.
	/// </summary>
	void Save();

	#endregion
}
