/*
 * Something that can be interrupted, exposing its interrupted flag, design component ID, services
 * and disposal state.
 */
using System;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	public interface IInterruptable
	{
		bool IsInterrupted { get; set; }
		ComponentIdentity DesignComponentId { get; }
		IServiceProvider ServiceProvider { get; }
		bool IsDisposed { get; }
	}
}
