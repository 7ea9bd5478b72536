using System.Drawing;

namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// The Autopilot options edited on their options page.
    /// </summary>
    public class AutopilotOptionsModel
    {
        public ConfirmationVerbosity ConfirmationVerbosity { get; set; }

        public int HighConfidenceThreshold { get; set; }

        public int MediumConfidenceThreshold { get; set; }

        public int PageTransitionEventWait { get; set; }

        public int PageTransitionMaxWait { get; set; }
    }

    /// <summary>
    /// The colors Autopilot highlights targets with, by kind of application.
    /// </summary>
    public class AutopilotHighlightColorsModel
    {
        public Color WindowsApplicationHighlightColor { get; set; }

        public Color WebApplicationHighlightColor { get; set; }

        public Color TextApplicationHighlightColor { get; set; }

        public Color WindowsApplicationTextColor { get; set; }

        public Color WebApplicationTextColor { get; set; }

        public Color TextApplicationTextColor { get; set; }
    }
}
