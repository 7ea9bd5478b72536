/*
 * Recording options stored in the TorrovioStudioConfig configuration. DefaultValue attributes only
 * describe defaults and do not assign them. The two delay properties also have matching
 * initializers, but RecordingMode has none, so a new instance holds its enum's zero value.
 */
using System.ComponentModel;
using Torrovio.Shared;

namespace Torrovio.Design.Models
{
    [Configuration("TorrovioStudioConfig", ConfigurationLocation.Custom)]
    public class RecordingSettings
    {
        /// <summary>
        ///     The recording tag inside the xml
        /// </summary>
        public const string RECORDING_CONFIG = "Recording";

        /// <summary>
        ///     Gets or sets the mode of recording to use
        /// </summary>
        [DefaultValue(RecordingMode.Targeted)]
        public RecordingMode RecordingMode { get; set; }

        /// <summary>
        ///     Gets or sets the amount of time to wait before we can consider hovering.
        ///     This is different than the double-click interval that we get from Windows.
        /// </summary>
        [DefaultValue(999000)]
        public int RecordingHoverDelay { get; set; } = 999000;

        /// <summary>
        ///     Gets or sets the amount of time to wait before we can consider the action a hover.
        ///     We are using the windows hover setting but there is no guarantee that it won't be changed
        ///     by someone, whether malicious or just curious, and change it to a really long time.
        ///     We need the setting here for safety. 1.5s is not such a terrible value.
        ///     It was determined by testing the typical time required for automation steps to
        ///     highlight when being run by Studio.
        /// </summary>
        [DefaultValue(1500)]
        public int RecordingActionHoverDelay { get; set; } = 1500;

        /// <summary>
        /// Off unless set, matching its DefaultValue attribute. No initializer is needed because
        /// false is already the bool default.
        /// </summary>
        [DefaultValue(false)]
        public bool FlashHighlightDuringTest { get; set; }
    }
}
