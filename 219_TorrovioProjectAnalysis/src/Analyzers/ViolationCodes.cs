/*
 * Holds the fixed codes that identify each kind of violation an analyzer can report, as string
 * constants.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    /// <summary>
    /// The class holds only constant fields, so it has no executable code to measure.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ViolationCodes
    {
        #region Violation Codes

        /// <summary>
        /// Codes are three-character strings rather than numbers, so leading zeros are kept; the
        /// first two digits group related checks and the last digit numbers the variant, for
        /// example 091 to 094 are all key checks and 141 and 142 both concern block kinds.
        /// </summary>
        public const string INVALID_METHOD = "001";
        public const string INVALID_EXIT_POINTS = "011";
        public const string NO_EXIT_POINT = "012";
        public const string NO_YIELDED = "021";
        public const string NO_ITEM_YIELDED = "022";
        public const string NO_WHILE = "023";
        public const string NO_DO = "024";
        public const string NO_INSTANCE = "031";
        public const string NO_MATCHING_MEMBER = "032";
        public const string UNCONNECTED_BLOCK = "041";
        public const string NO_EXECUTION_BLOCK = "042";
        public const string NO_EXECUTION_ENTRY_POINT = "043";
        public const string NO_EXECUTION_EXIT_POINT = "044";
        public const string NO_EXECUTION_EVENT = "045";
        public const string NO_EXECUTION_JUMP = "046";
        public const string NO_EXECUTION_LABEL = "047";
        public const string UNUSED_COMPONENT = "051";
        /// <summary>
        /// The 06x group is the pair WaitAnalyzer declares on its class and checks for wait blocks.
        /// </summary>
        public const string NO_WAIT_FOR_EVENT_SETUP = "061";
        public const string NO_WAIT_TIMEOUT = "062";
        public const string SUPPRESS_ERRORS_TRUE = "071";
        public const string SUPPRESS_ERRORS_FALSE = "072";
        public const string HAS_COMMENTS = "081";
        public const string NO_COMMENTS = "082";
        public const string MISSING_KEY = "091";
        public const string INVALID_UPSTREAM_KEY_NONE = "092";
        public const string INVALID_UPSTREAM_KEY_SMART = "093";
        public const string MISSING_SMART_KEY_LINK = "094";
        /// <summary>
        /// The limit this code refers to is the BlockLimit value exposed by IBlockLimitAnalyzer.
        /// </summary>
        public const string TOO_MANY_BLOCKS = "101";
        public const string INVALID_BREAK = "111";
        public const string INVALID_MESSAGEMANIFEST_CODE = "121";
        public const string MISSING_MESSAGEMANIFEST_CODE = "122";
        public const string MISSING_CATCH_EXCEPTION_EXECUTION = "131";
        public const string DEPRECATED_BLOCK = "141";
        public const string PLACEHOLDER_BLOCK = "142";
        public const string DEPRECATED_CONTROL = "151";
        public const string INVALID_ASO_IN_APP = "161";
        public const string ROBOT_RUNTIME_HELPER = "171";
        public const string DUPLICATE_ID = "181";
        public const string TODO = "191";

        #endregion
    }
}
