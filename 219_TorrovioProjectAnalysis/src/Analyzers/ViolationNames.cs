/*
 * Holds the short display titles for violations, as string constants. An analyzer pairs one of
 * these with a code from ViolationCodes in its Violation attribute. WaitAnalyzer, for example,
 * gives the NO_WAIT_FOR_EVENT_SETUP code and the NO_WAIT_FOR_EVENT_SETUP name together.
 * Identifiers here do not always match those in ViolationCodes, so find a pairing in the attribute
 * that declares it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    /// <summary>
    /// Unlike ViolationCodes this class is not static, but its members are constants and are still
    /// read through the type name.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ViolationNames
    {
        #region Violation Names

        public const string INVALID_MEMBER = "Invalid member";
        public const string EXCEEDS_BLOCK_LIMIT = "Exceeds block limit";
        public const string COMMENTS_ADDED = "Comments added";
        public const string COMMENTS_NOT_ADDED = "Comments not added";
        public const string MISSING_CONTEXT_KEY = "Missing context key";
        /// <summary>
        /// This name and the next two share their identifiers with codes 092, 093 and 094.
        /// </summary>
        public const string INVALID_UPSTREAM_KEY_NONE = "Invalid key: None";
        public const string INVALID_UPSTREAM_KEY_SMART = "Invalid key: SmartKey";
        public const string MISSING_SMART_KEY_LINK = "SmartKey missing input";
        public const string NO_EXIT_POINT = "No exit point";
        public const string INVALID_EXIT_POINTS = "Invalid exit points";
        /// <summary>
        /// These four names carry the words Yielded, ItemYielded, While and Do on their own, while
        /// the matching codes are NO_YIELDED, NO_ITEM_YIELDED, NO_WHILE and NO_DO.
        /// </summary>
        public const string YIELDED = "Yielded";
        public const string ITEM_YIELDED = "ItemYielded";
        public const string WHILE = "While";
        public const string DO = "Do";
        public const string INVALID_BREAK = "Invalid break";
        public const string INVALID_BLOCK = "Invalid block";
        public const string UNCONNECTED_BLOCK = "Unconnected block";
        public const string NO_EXECUTION_BLOCK = "Abnormal execution end";
        public const string NO_EXECUTION_ENTRY_POINT = "Orphaned entry point";
        public const string NO_EXECUTION_EXIT_POINT = "Orphaned exit point ";
        public const string NO_EXECUTION_EVENT = "Orphaned event";
        public const string NO_EXECUTION_JUMP = "Orphaned jump";
        public const string NO_EXECUTION_LABEL = "Orphaned label";
        public const string UNUSED_COMPONENT = "Unused component";
        public const string NO_WAIT_FOR_EVENT_SETUP = "WaitForEvent setup";
        public const string NO_WAIT_TIMEOUT = "Timeout port unconnected";
        /// <summary>
        /// These two names use ENABLED and DISABLED, where the codes use SUPPRESS_ERRORS_TRUE and
        /// SUPPRESS_ERRORS_FALSE.
        /// </summary>
        public const string SUPPRESS_ERRORS_ENABLED = "SuppressErrors enabled";
        public const string SUPPRESS_ERRORS_DISABLED = "SuppressErrors disabled";
        public const string INVALID_MESSAGEMANIFEST_CODE = "Invalid MessageManifest code";
        public const string MISSING_MESSAGEMANIFEST_CODE = "Missing MessageManifest code";
        public const string MISSING_CATCH_EXCEPTION_EXECUTION = "Catch exception unconnected";
        public const string DEPRECATED_BLOCK = "Deprecated Block";
        public const string PLACEHOLDER_BLOCK = "Contains Placeholder Block";
        public const string DEPRECATED_CONTROL = "Deprecated Control";
        public const string NO_MATCHING_MEMBER = "No matching member";
        public const string INVALID_ASO_METHOD = "Invalid ASO method";
        public const string ROBOT_RUNTIME_HELPER = "Robot Runtime Helper";
        public const string DUPLICATE_ID = "Duplicate ID";
        public const string TODO = "Contains To Do block";

        #endregion
    }
}
