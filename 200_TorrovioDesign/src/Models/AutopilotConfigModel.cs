/*
 * Autopilot settings kept in the roaming TorrovioStudioConfig configuration: the on/off switch,
 * model name, history size, confirmation verbosity, three confidence thresholds, page transition
 * waits, and highlight and text colours per application kind. Each DefaultValue attribute repeats
 * its property initializer, so the two must be changed together to stay in agreement. The
 * constants give the bounds and the defaults the properties start from.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Models
{
	/// <summary>
	/// Model class for Autopilot config.
	/// </summary>
	[Configuration("TorrovioStudioConfig", ConfigurationLocation.Roaming)]
	public class AutopilotConfigModel
	{
		public const string SECTION_NAME = "Autopilot";
		/// <summary>
		/// The threshold bounds are staggered by one: low may be 1 to 98, medium 2 to 99 and high 3
		/// to 100. This leaves room for strictly increasing low &lt; medium &lt; high values at
		/// both ends, e.g. 1, 2, 3 or 98, 99, 100.
		/// </summary>
		public const int MAXIMUM_HIGH_CONFIDENCE_THRESHOLD = 100;
		public const int MAXIMUM_MEDIUM_CONFIDENCE_THRESHOLD = 99;
		public const int MAXIMUM_LOW_CONFIDENCE_THRESHOLD = 98;
		public const int MINIMUM_LOW_CONFIDENCE_THRESHOLD = 1;
		public const int MINIMUM_MEDIUM_CONFIDENCE_THRESHOLD = 2;
		public const int MINIMUM_HIGH_CONFIDENCE_THRESHOLD = 3;
		/// <summary>
		/// The defaults 95, 50 and 30 keep high above medium above low, and each lies within its
		/// bounds.
		/// </summary>
		public const int DEFAULT_HIGH_THRESHOLD = 95;
		public const int DEFAULT_MEDIUM_THRESHOLD = 50;
		/// <summary>
		/// LowConfidenceThreshold is marked JsonIgnore, so when the settings pass through
		/// Newtonsoft.Json it is neither written nor read and keeps this initial value.
		/// </summary>
		public const int DEFAULT_LOW_THRESHOLD = 30;
		/// <summary>
		/// The event wait default of 1500 lies below the maximum wait default of 7000.
		/// </summary>
		public const int DEFAULT_PAGE_TRANSITION_EVENT_WAIT = 1500;
		public const int DEFAULT_PAGE_TRANSITION_MAX_WAIT = 7000;
		/// <summary>
		/// Shared defaults for the window, web and text application highlight and text colour
		/// properties, which hold them as strings rather than Color values.
		/// </summary>
		public const string DEFAULT_HIGHLIGHT_COLOR = "0x66CDAA";
		public const string DEFAULT_TEXT_COLOR = "0xFFFFFF";

		/// <summary>
		/// Gets or sets a value indicating whether buddy is enabled.
		/// </summary>
		public bool Enabled { get; set; }
		
		/// <summary>
		/// Gets or sets the fullname of the selected gpt model
		/// </summary>
		public string Model { get; set; }

		/// <summary>
		/// Gets or sets the max count of chat histories to be shown.
		/// </summary>
		[DefaultValue(5)]
		public int MaxHistoryRecords { get; set; } = 5;

		/// <summary>
		/// Gets or sets the confirmation verbosity.
		/// </summary>
		public ConfirmationVerbosity ConfirmationVerbosity { get; set; } = ConfirmationVerbosity.High;

		/// <summary>
		/// Gets or sets the High Confidence threshold.
		/// </summary>
		[DefaultValue(DEFAULT_HIGH_THRESHOLD)]
		public int HighConfidenceThreshold { get; set; } = DEFAULT_HIGH_THRESHOLD;

		/// <summary>
		/// Gets or sets the Medium Confidence threshold.
		/// </summary>
		[DefaultValue(DEFAULT_MEDIUM_THRESHOLD)]
		public int MediumConfidenceThreshold { get; set; } = DEFAULT_MEDIUM_THRESHOLD;
		
		/// <summary>
		/// Gets or sets the Low Confidence threshold.
		/// </summary>
		[JsonIgnore, DefaultValue(DEFAULT_LOW_THRESHOLD)]
		public int LowConfidenceThreshold { get; set; } = DEFAULT_LOW_THRESHOLD;

		/// <summary>
		/// Gets or sets the Page Transition Event Wait value.
		/// </summary>
		[DefaultValue(DEFAULT_PAGE_TRANSITION_EVENT_WAIT)]
		public int PageTransitionEventWait { get; set; } = DEFAULT_PAGE_TRANSITION_EVENT_WAIT;

		/// <summary>
		/// Gets or sets the Page Transition max wait value.
		/// </summary>
		[DefaultValue(DEFAULT_PAGE_TRANSITION_MAX_WAIT)]
		public int PageTransitionMaxWait { get; set; } = DEFAULT_PAGE_TRANSITION_MAX_WAIT;

		/// <summary>
		/// Gets or sets the windows apllication highlight color.
		/// </summary>
		[DefaultValue(DEFAULT_HIGHLIGHT_COLOR)]
		public string WindowsApplicationHighlightColor { get; set; } = DEFAULT_HIGHLIGHT_COLOR;

		/// <summary>
		/// Gets or sets the web apllication highlight color.
		/// </summary>
		[DefaultValue(DEFAULT_HIGHLIGHT_COLOR)]
		public string WebApplicationHighlightColor { get; set; } = DEFAULT_HIGHLIGHT_COLOR;
		
		/// <summary>
		/// Gets or sets the text apllication highlight color.
		/// </summary>
		[DefaultValue(DEFAULT_HIGHLIGHT_COLOR)]
		public string TextApplicationHighlightColor { get; set; } = DEFAULT_HIGHLIGHT_COLOR;

		/// <summary>
		/// Gets or sets the windows apllication text color.
		/// </summary>
		[DefaultValue(DEFAULT_TEXT_COLOR)]
		public string WindowsApplicationTextColor { get; set; } = DEFAULT_TEXT_COLOR;
		
		/// <summary>
		/// Gets or sets the web apllication text color.
		/// </summary>
		[DefaultValue(DEFAULT_TEXT_COLOR)]
		public string WebApplicationTextColor { get; set; } = DEFAULT_TEXT_COLOR;
		
		/// <summary>
		/// Gets or sets the text applications text color.
		/// </summary>
		[DefaultValue(DEFAULT_TEXT_COLOR)]
		public string TextApplicationTextColor { get; set; } = DEFAULT_TEXT_COLOR;
	}
}
