namespace Torrovio.Core.Services
{
    /// <summary>
    /// Defines the pause service.
    /// </summary>
    public interface IPauseService
    {
        /// <summary>
        /// Pauses the current thread of execution.
        /// </summary>
        /// <param name="milliseconds">Milliseconds to pause.</param>
        void Sleep(int milliseconds);
    }
}
