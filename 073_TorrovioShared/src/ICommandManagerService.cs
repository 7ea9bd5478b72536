namespace Torrovio.Shared
{
    /// <summary>
    /// Lets services ask the UI to re-evaluate whether its commands can execute.
    /// </summary>
    public interface ICommandManagerService
    {
        /// <summary>
        /// Asks, on the UI thread, for every command's CanExecute to be queried again.
        /// </summary>
        void RefreshCommands();
    }
}
