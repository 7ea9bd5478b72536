/*
 * Event data carrying an adapter component, its friendly name and the reason it is not ready, all
 * fixed at construction.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Runtime.Core;

public class RobotNotReadyForWorkArgs : EventArgs
{
	public IDesignComponent AdapterHandle { get; }

	public string AdapterName { get; }

	public string Reason { get; }

	public RobotNotReadyForWorkArgs(IDesignComponent component, string adapterFriendlyName, string reason)
	{
		AdapterHandle = component;
		AdapterName = adapterFriendlyName;
		Reason = reason;
	}
}
