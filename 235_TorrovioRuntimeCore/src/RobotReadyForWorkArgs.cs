/*
 * Event data carrying an adapter component and its friendly name, both set once in the
 * constructor.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Runtime.Core;

public class RobotReadyForWorkArgs : EventArgs
{
	public IDesignComponent AdapterHandle { get; }

	public string AdapterName { get; }

	public RobotReadyForWorkArgs(IDesignComponent component, string adapterFriendlyName)
	{
		AdapterHandle = component;
		AdapterName = adapterFriendlyName;
	}
}
