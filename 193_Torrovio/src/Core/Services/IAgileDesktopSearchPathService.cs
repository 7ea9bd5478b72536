namespace Torrovio.Core.Services
{
    /// <summary>
    /// Finds where the installed Agile Desktop keeps its UI files.
    /// </summary>
    public interface IAgileDesktopSearchPathService
    {
        /// <summary>
        /// The folder of the Agile Desktop UI files; false when it cannot be found.
        /// </summary>
        bool GetUIFileDirectory(out string directory);
    }
}
