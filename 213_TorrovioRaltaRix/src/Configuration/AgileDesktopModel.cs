using System.Drawing;

namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Configuration model for agile desktop settings.
    /// </summary>
    public class AgileDesktopModel
    {
        /// <summary>
        /// Gets or sets the logo URL.
        /// </summary>
        public string LogoUrl { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the user can hide the desktop.
        /// </summary>
        public bool UserCanHide { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the user can exit the desktop.
        /// </summary>
        public bool UserCanExit { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the desktop is always on top.
        /// </summary>
        public bool TopMost { get; set; }
        /// <summary>
        /// Gets or sets the UI read timeout in milliseconds.
        /// </summary>
        public int ReadUITimeout { get; set; }
        /// <summary>
        /// Gets or sets the accent color for the desktop.
        /// </summary>
        public Color AccentColor { get; set; }
        /// <summary>
        /// Gets or sets the view type.
        /// </summary>
        public string ViewType { get; set; }
        /// <summary>
        /// Gets or sets the custom image path.
        /// </summary>
        public string CustomImagePath { get; set; }
    }
}
