/*
 * Asks WPF to re-evaluate CanExecute on all commands, routed through the UI thread invoker.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
	/// <summary>
	/// Implements the <see cref="ICommandManagerService" /> interface.
	/// </summary>
	[ExcludeFromCodeCoverage]
	[Registration(RegistrationType.Transient)]
	public class CommandManagerService : ICommandManagerService
	{
		private readonly IUIThreadInvoker mUIThreadInvoker;

		/// <summary>
		/// The basic constructor.
		/// </summary>
		/// <param name="uIThreadInvoker">The UI thread invoker service.</param>
		public CommandManagerService(IUIThreadInvoker uIThreadInvoker)
		{
			mUIThreadInvoker = uIThreadInvoker;
		}

		/// <inheritdoc />
		public void RefreshCommands()
		{
			// The requery is handed to the invoker to be scheduled, so callers need not be on the
			// UI thread.
			mUIThreadInvoker.ScheduleInvoke(CommandManager.InvalidateRequerySuggested);
		}
	}
}
