/*
 * Shared constants for layout spacing, zoom limits, the filter range and the link descriptions
 * that OverviewLink ranks when it orders connections.
 */
namespace Torrovio.ProjectOverview
{
    public static class ProjectOverviewConsts
    {
        //Layout
        public const int HORIZONTAL_SEPARATION = 50;
        public const int VERTICAL_SEPARATION = 30;
        public const int ROUTER_OFFSET = 14;

        //Zoom settings
        public const double ZOOM_MIN = 0.5;
        public const double ZOOM_MAX = 1.5;
        public const double ZOOM_CHANGE_VALUE = 0.1;
        public const double ZOOM_SCALING_FACTOR = 100;

        //Filter
        public const int DEFAULT_FILTER_LEVEL = 25;
        public const int FILTER_MIN = 1;
        public const int FILTER_MAX = 100;
        public const int FILTER_CHANGE_VALUE = 6;
        public const int FILTER_PARAMS_THRESHOLD = 54;
        /// <summary>
        /// Integer arithmetic gives 100 * 4 / 5 = 80 at compile time, and the value follows
        /// FILTER_MAX if that changes.
        /// </summary>
        public const int HARDCODED_VALUES_THRESHOLD = FILTER_MAX * 4 / 5;

        //Local link constants
        public const string ITEM_YIELDED = "ItemYielded";
        public const string BREAK = "LoopBroken";
        public const string COMPLETED = "Completed";

        //Decisions
        public const string TRUE = "True";
        public const string FALSE = "False";

        //Iteration
        public const string YIELDED = "Yielded";
        /// <summary>
        /// Links are matched on these string values, so DO compares against "Iteration" and WHILE
        /// against "Evaluate" in the while-loop case of OverviewLink.
        /// </summary>
        public const string DO = "Iteration";
        public const string WHILE = "Evaluate";

        //Error
        public const string NONE = "None";

        //MessageBoxCommand
        public const string OK = "OK";
        public const string CANCEL = "Cancel";
        public const string ABORT = "Abort";
        public const string RETRY = "Retry";
        public const string IGNORE = "Ignore";
        public const string YES = "Yes";
        public const string NO = "No";
        public const string TRY_AGAIN = "TryAgain";
        public const string CONTINUE = "Continue";

        /// <summary>
        /// The escape is a single character outside the basic plane, so in UTF-16 the string begins
        /// with a surrogate pair and its Length counts two for it.
        /// </summary>
        public const string SENSITIVE_DATA = "\U0001F512 Sensitive data";
    }
}
