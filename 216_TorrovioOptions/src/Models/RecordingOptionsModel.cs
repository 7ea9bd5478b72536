using System.ComponentModel;

namespace Torrovio.Options.Models
{
    /// <summary>
    /// The recording settings the options page edits.
    /// </summary>
    public class RecordingOptionsModel
    {
        /// <summary>
        /// Milliseconds the mouse rests on a control before recording counts it as hovering.
        /// </summary>
        [DisplayName("Hover delay")]
        public int RecordingHoverDelay { get; set; } = 999000;

        /// <summary>
        /// Milliseconds the mouse rests on a control before recording counts the action as a hover.
        /// </summary>
        [DisplayName("Action hover delay")]
        public int RecordingActionHoverDelay { get; set; } = 1500;
    }
}
