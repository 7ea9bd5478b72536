using System;
using System.Windows.Input;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Commands
{
    /// <summary>
    /// A delegate command that does not let out what its action throws: the exception is logged and shown
    /// to the user as an error.
    /// </summary>
    public class SafeDelegateCommand : ICommand
    {
        public SafeDelegateCommand(IMessageService messageService, ILogger logger, Action<object> executeMethod)
            : this(messageService, logger, executeMethod, null)
        {
        }

        public SafeDelegateCommand(IMessageService messageService, ILogger logger, Action<object> executeMethod, Func<object, bool> canExecuteMethod)
        {
            mMessageService = messageService;
            mLogger = logger;
            mExecuteMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            mCanExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Raised when the command manager asks the commands to re-query whether they can execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return mCanExecuteMethod == null || mCanExecuteMethod(parameter);
        }

        public void Execute(object parameter)
        {
            try
            {
                mExecuteMethod(parameter);
            }
            catch (Exception ex)
            {
                mLogger?.LogError(SharedLoggerConsts.SYSTEM, ex, $"A command failed: {ex.Message}");
                mMessageService?.ShowError(SharedLoggerConsts.SYSTEM, ex);
            }
        }

        private readonly IMessageService mMessageService;
        private readonly ILogger mLogger;
        private readonly Action<object> mExecuteMethod;
        private readonly Func<object, bool> mCanExecuteMethod;
    }

    /// <summary>
    /// A <see cref="SafeDelegateCommand"/> whose parameter is of type T; a parameter of another type reaches the
    /// action as null.
    /// </summary>
    public class SafeDelegateCommand<T> : SafeDelegateCommand where T : class
    {
        public SafeDelegateCommand(IMessageService messageService, ILogger logger, Action<T> executeMethod)
            : this(messageService, logger, executeMethod, null)
        {
        }

        public SafeDelegateCommand(IMessageService messageService, ILogger logger, Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(messageService, logger,
                  executeMethod == null ? null : (Action<object>)(parameter => executeMethod(parameter as T)),
                  canExecuteMethod == null ? null : (Func<object, bool>)(parameter => canExecuteMethod(parameter as T)))
        {
        }
    }
}
