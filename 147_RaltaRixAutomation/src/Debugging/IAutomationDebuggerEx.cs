/*
 * Full debugger surface: thread and context lifecycle events, editing and execution state, and
 * watch-style access to a host's properties. Evaluate and Modify name a connectable host and a
 * property. They also take an execution args hash code that ties the access to one execution, the
 * same kind of value carried by LinkInfo.ExecutionArgsHashCode and PausedArgsHashCode.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;

namespace RaltaRix.Automation.Debugging
{
	/// <summary>
	/// Must be [Serializable] or inherit from MarshalByRefObject so can be passed 
	/// across appDomain boundaries.
	/// </summary>
	/// <remarks>
	/// This interface contains all public members currently on the Debugger.
	/// If adding or updating a method, be sure to do so on the DebuggerExtension as well.
	/// </remarks>
	public interface IAutomationDebuggerEx : IAutomationDebugger
	{
		event EventHandler<ThreadEventArgs> ContextExited;
		event EventHandler<ThreadEventArgs> ContextEntered;

		event EventHandler<ThreadEventArgs> ThreadStarted;
		event EventHandler<ThreadEventArgs> ThreadExited;

		event EventHandler EditingEnabledChanged;
		event EventHandler ExecutionStarted;
		event EventHandler ExecutionCompleted;

		bool IsExecuting { get; }
		bool EditingEnabled { get; }

		IEnumerable<int> GetActiveThreads();
		/// <summary>
		/// Evaluate reports failure inside the returned EvalResult, while Modify reports only a
		/// bool.
		/// </summary>
		EvalResult Evaluate(ComponentIdentity connectableHostId, string propertyName, int executionArgsHashCode);
		bool Modify(ComponentIdentity connectableHostId, string propertyName, object value, int executionArgsHashCode);
		void EnableEditing();
	}
}
