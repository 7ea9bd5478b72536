using System.Collections.Generic;
using System.Windows.Input;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Command service
    /// </summary>
    public interface ICommandBindingService
    {
        /// <summary>
        /// Gets command bindings
        /// </summary>
        IEnumerable<CommandBinding> CommandBindings { get; }

        /// <summary>
        /// Registers commands
        /// </summary>
        void RegisterCommands();

        /// <summary>
        /// Registers single command
        /// </summary>
        void Register(CommandBindingCollection commandBindings);

        /// <summary>
        /// Executes command
        /// </summary>
        void Execute(CommandType commandType, object arguments);

        /// <summary>
        /// Determines if command can be executed
        /// </summary>
        bool CanExecute(CommandType commandType, object arguments);
    }
}
