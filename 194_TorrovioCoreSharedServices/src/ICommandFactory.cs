using System;
using System.Windows.Input;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Makes the commands view models bind to; the commands report what their actions throw instead of
    /// letting it out.
    /// </summary>
    public interface ICommandFactory
    {
        ICommand CreateCommand(Action<object> executeMethod, Func<object, bool> canExecuteMethod = null);

        ICommand CreateCommand<T>(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null) where T : class;
    }
}
