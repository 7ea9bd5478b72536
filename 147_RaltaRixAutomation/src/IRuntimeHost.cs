/*
 * Service container for a running project: exposes the project's identity, paths, configuration,
 * target environment, debugger and runtime contexts, and the design components it loaded. Its
 * lifecycle events cover starting, the start of each context, initialization, all contexts
 * started, cancelable stopping and stopped. Further events report the loading of each design
 * component file before and after it loads.
 */
using System.Collections.Generic;
using RaltaRix.Automation.Debugging;
using RaltaRix.Design;
using RaltaRix.Runtime;

namespace RaltaRix.Automation
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using RaltaRix.ComponentModel;

	/// <summary>
	/// Provides a runtime environment hosting an automator interface instance.
	/// </summary>
	public interface IRuntimeHost : IServiceContainer
	{
		ComponentIdentity ProjectId { get; }

		string ProjectPath { get; }
		string RunFromPath { get; }
		IAutomationDebuggerEx Debugger { get; }
		bool IsStopping { get; }
		string ProjectConfigName { get; }
		TargetEnvironment TargetEnvironment { get; }

		IEnumerable<IDesignComponent> GetDesignComponents();

		IEnumerable<IRuntimeContext> Contexts { get; }

		void ReloadAutomations();

		event EventHandler Starting;
		event ContextEventHandler Started;
		event EventHandler Initialized;
		event EventHandler AllStarted;
		event CancelEventHandler Stopping;
		event EventHandler Stopped;

		event FileNameEventHandler DesignComponentLoading;
		event FileNameEventHandler DesignComponentLoaded;
	}
}
