using RaltaRix.Adapters.Windows;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Holds a reference to the window or the process (and possibly the component if we do not want to exclude the whole window or process that
    /// it lives in.
    /// </summary>
    public class ProcessExclusionRequest
    {
        /// <summary>
        /// Gets or sets the process that is either the subject of the exclusion, or just the source for the Mode information
        /// </summary>
        public IWindowsProcess Process { get; set; }

        /// <summary>
        /// Gets or sets the optional component if the exclusion is at that level. A process or a window may simply have the Mode
        /// indicate how it is excluded, which can be used by the owning window to determine actions also such as
        /// excluding know window DLLs, etc. So this object might be null for that reason.
        /// </summary>
        public object Component { get; set; }

        /// <summary>
        /// Gets or sets the mode for the process and possibly the component as well
        /// </summary>
        public ExcludeProcessMode Mode { get; set; }
    }
}
