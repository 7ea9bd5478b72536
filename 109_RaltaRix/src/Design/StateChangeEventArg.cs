/*
 * Event data for a DesignerShell state transition, giving handlers both the state before and the
 * state after so they can react to particular transitions.
 */
using System;
using RaltaRix.Solution;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about a State change of a <see cref="DesignerShell"/>.
	/// </summary>
	public class StateChangeEventArg : EventArgs
	{
		/// <summary>
		/// The original state before the change.
		/// </summary>
		public DesignerShellState OriginalState { get; private set; }
		/// <summary>
		/// The current state, after the change.
		/// </summary>
		public DesignerShellState CurrentState { get; private set; }

		/// <summary>
		/// Initialize a new instance of <see cref="StateChangeEventArg"/>.
		/// </summary>
		/// <param name="originalState">The original state before the change.</param>
		/// <param name="currentState">The current state, after the change.</param>
		public StateChangeEventArg(DesignerShellState originalState, DesignerShellState currentState)
		{
			// The first argument is the old state and the second the new; both share a type, so
			// swapping them compiles but reverses the reported transition.
			OriginalState = originalState;
			CurrentState = currentState;
		}
	}
}
