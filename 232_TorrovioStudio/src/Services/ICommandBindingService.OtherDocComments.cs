using Torrovio.Studio.Shared;
using System.Collections.Generic;
using System.Windows.Input;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Represents the command handler service
	/// </summary>
	public interface ICommandBindingService
	{
		/// <summary>
		/// Gets the command bindings
		/// </summary>
		/// <returns>The bindings</returns>
		IEnumerable<CommandBinding> CommandBindings { get; }

		/// <summary>
		/// Register the event handlers for commands
		/// </summary>
		void RegisterCommands();

		/// <summary>Registers the command bindings.</summary>
		/// <param name="commandBindings">The command bindings.</param>
		void Register(CommandBindingCollection commandBindings);

		/// <summary>Executes the given command.</summary>
		/// <param name="commandType">Type of the command.</param>
		/// <param name="arguments">The arguments.</param>
		void Execute(CommandType commandType, object arguments);

		/// <summary>Query if this service can execute the given command.</summary>
		/// <param name="commandType">Type of the command.</param>
		/// <param name="arguments">The arguments.</param>
		/// <returns>
		/// true if the command be executed, false if not because of the specified command type
		/// </returns>
		bool CanExecute(CommandType commandType, object arguments);
	}
}
