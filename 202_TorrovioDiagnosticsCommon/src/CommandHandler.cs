using System.Windows.Input;

namespace Torrovio.Diagnostics.Common;

/// <summary>
/// A command that runs an action, with or without the command parameter, when it can execute.
/// </summary>
public class CommandHandler : ICommand
{
    private readonly Action<object> mExecute;
    private readonly Func<bool> mCanExecute;

    /// <param name="execute">Action run with the command parameter.</param>
    /// <param name="canExecute">Whether the command can run; null: always.</param>
    public CommandHandler(Action<object> execute, Func<bool> canExecute = null)
    {
        mExecute = execute ?? throw new ArgumentNullException(nameof(execute));
        mCanExecute = canExecute;
    }

    /// <param name="execute">Action run without the command parameter.</param>
    /// <param name="canExecute">Whether the command can run; null: always.</param>
    public CommandHandler(Action execute, Func<bool> canExecute = null)
        : this(execute == null ? null : new Action<object>(_ => execute()), canExecute)
    {
    }

    /// <summary>
    /// Raised when WPF asks the commands to check again whether they can run.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object parameter)
    {
        return mCanExecute == null || mCanExecute();
    }

    public void Execute(object parameter)
    {
        mExecute(parameter);
    }
}
