/*
 * Holds the fixed display text, descriptions and sort indexes that metric calculators report, plus
 * placeholder strings shown in place of metric values. Each metric has a NAME, a DESCRIPTION and
 * an INDEX constant, which a calculator returns as DisplayName, DetailedDescription and SortIndex.
 * Because every member is const, the concatenated descriptions are also compile-time constants.
 */
namespace Torrovio.Applications.Metrics
{
    public static class CalculatorConsts
    {
        /// <summary>
        /// Both suffixes begin with a space, so appending one straight onto a name reads, for
        /// example, "Techniques in use for .NET".
        /// </summary>
        public const string DOTNET_USAGE_DESCRIPTION = " for .NET";
        public const string WEB_USAGE_DESCRIPTION = " for webpages";
        /// <summary>
        /// Appended after two spaces to the four per-application attribute descriptions below, so
        /// all four end with the same sentence.
        /// </summary>
        public const string ONLY_TRACK_WEBPAGE = "This metric only tracks webpage attributes.";

        public const string AVERAGE_ELIMINATED_ATTRIBUTES_NAME = "Average count of eliminated attributes";
        public const string AVERAGE_ELIMINATED_ATTRIBUTES_DESCRIPTION =
            "The average number of eliminated attributes for a control in this application.  " + ONLY_TRACK_WEBPAGE;
        /// <summary>
        /// Sort indexes are not unique: each value from 0 through 5 is used by two metrics and 6 by
        /// one. SortIndex alone therefore does not decide the order between two metrics that share
        /// a number.
        /// </summary>
        public const int AVERAGE_ELIMINATED_ATTRIBUTES_INDEX = 3;

        public const string AVERAGE_TRACKED_ATTRIBUTES_NAME = "Average count of tracked attributes";
        public const string AVERAGE_TRACKED_ATTRIBUTES_DESCRIPTION =
            "The average number of attributes that are tracked for a control in this application.  " + ONLY_TRACK_WEBPAGE;
        public const int AVERAGE_TRACKED_ATTRIBUTES_INDEX = 2;

        public const string ELIMINATED_ATTRIBUTES_NAME = "Eliminated attributes";
        public const string ELIMINATED_ATTRIBUTES_DESCRIPTION =
            "These attributes are not used for identification of the control.";
        public const int ELIMINATED_ATTRIBUTES_INDEX = 2;

        public const string ELIMINATED_ATTRIBUTES_COUNT_NAME = "Eliminated attributes count";
        public const string ELIMINATED_ATTRIBUTES_COUNT_DESCRIPTION =
            "The number of attributes that are eliminated for the control. Eliminated attributes will not be used to identify this control.";
        public const int ELIMINATED_ATTRIBUTES_COUNT_INDEX = 4;

        public const string LATEST_LEARNING_NAME = "Time of latest learning";
        public const string LATEST_LEARNING_DESCRIPTION =
            "The moment that X-ray Vision last learned new information about this control.";
        public const int LATEST_LEARNING_INDEX = 1;

        public const string LATEST_MATCH_TIMESTAMP_NAME = "Time of latest match";
        public const string LATEST_MATCH_TIMESTAMP_DESCRIPTION =
            "The moment that this control was last matched in Robot Studio.";
        /// <summary>
        /// Index 0 is shared with MOST_RELIABLE_ATTRIBUTE_INDEX.
        /// </summary>
        public const int LATEST_MATCH_TIMESTAMP_INDEX = 0;

        public const string LEAST_RELIABLE_ATTRIBUTE_NAME = "Least reliable attribute";
        public const string LEAST_RELIABLE_ATTRIBUTE_DESCRIPTION =
            "These attributes are rarely used to identify controls in this application.  " + ONLY_TRACK_WEBPAGE;
        public const int LEAST_RELIABLE_ATTRIBUTE_INDEX = 1;

        public const string MOST_RECENT_ELIMINATION_NAME = "Latest eliminated attribute";
        public const string MOST_RECENT_ELIMINATION_DESCRIPTION =
            "The most recently eliminated attribute. This attribute is not used to identify this control.";
        public const int MOST_RECENT_ELIMINATION_INDEX = 5;

        public const string MOST_RELIABLE_ATTRIBUTE_NAME = "Most reliable attribute";
        public const string MOST_RELIABLE_ATTRIBUTE_DESCRIPTION =
            "These attributes are often used to identify controls in this application.  " + ONLY_TRACK_WEBPAGE;
        public const int MOST_RELIABLE_ATTRIBUTE_INDEX = 0;

        /// <summary>
        /// Placeholder value strings; the verbatim @ prefix changes nothing here because the text
        /// has no backslashes.
        /// </summary>
        public const string XRAY_EMPTY_VALUE_STRING = @"<none>";
        public const string XRAY_ERROR_STRING = @"<error>";
        /// <summary>
        /// XrayUsagePerTechniqueCalculator returns this as the only list entry when any ghost list
        /// it reads has null Ghosts.
        /// </summary>
        public const string XRAY_NOT_FOUND_STRING = @"Results not found. Try saving application and hit Refresh.";

        public const string XRAY_FILE_LIST_LOCATION = "All files can be found at:";
        public const string XRAY_FILE_LIST_NAME = "X-ray Vision files";
        public const string XRAY_FILE_LIST_DESCRIPTION =
            "Where to find the X-ray files associated with this application.";
        /// <summary>
        /// Shares index 5 with MOST_RECENT_ELIMINATION_INDEX.
        /// </summary>
        public const int XRAY_FILE_LIST_INDEX = 5;

        public const string XRAY_TECHNIQUE_ATTRIBUTE_PATH = "Attribute path technique";
        public const string XRAY_TECHNIQUE_CONTROL_ID = "Control ID technique";
        public const string XRAY_TECHNIQUE_DETAILS_NAME = "Technique details";
        public const string XRAY_TECHNIQUE_DETAILS_DESCRIPTION =
            "Shows data that describes the X-ray Vision technique being used to match this control.";
        public const int XRAY_TECHNIQUE_DETAILS_INDEX = 4;
        public const string XRAY_TECHNIQUE_NEIGHBORS = "Neighbors technique";
        public const string XRAY_TECHNIQUE_RELATIVE_POSITION = "Relative position technique";
        public const string XRAY_TECHNIQUE_USED_NAME = "X-ray technique used";
        public const string XRAY_TECHNIQUE_USED_DESCRIPTION =
            "The X-ray Vision technique that is used to match this control.";
        public const int XRAY_TECHNIQUE_USED_INDEX = 6;

        public const string XRAY_USAGE_PER_TECHNIQUE_NAME = @"Techniques in use";
        public const string XRAY_USAGE_PER_TECHNIQUE_DESCRIPTION =
            @"A breakdown of how often each X-ray Vision technique is used to match controls in this application.  This metric only tracks .NET techniques.";

        /// <summary>
        /// Used as the SortIndex of XrayUsagePerTechniqueCalculator, and equal to
        /// AVERAGE_ELIMINATED_ATTRIBUTES_INDEX.
        /// </summary>
        public const int XRAY_USAGE_PER_TECHNIQUE_INDEX = 3;
    }
}
