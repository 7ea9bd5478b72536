/*
 * Defines the display names of the categories that ViolationAttribute uses to group violation
 * codes. The analyzers here use AUTOMATION_CONTENT, BEST_PRACTICES and RUNTIME. The values are
 * const, so they can serve as attribute arguments.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    [ExcludeFromCodeCoverage]
    public class ViolationGroups
    {
        #region Assets

        public const string ASSETS = "Assets";

        #endregion Assets

        #region Automation Content

        public const string AUTOMATION_CONTENT = "Automation content";

        #endregion Automation Content

        #region Best Practices

        public const string BEST_PRACTICES = "Best practices";

        #endregion Best Practices

        #region Connections Missing

        /// <summary>
        /// The display text is just "Connections".
        /// </summary>
        public const string CONNECTIONS_MISSING = "Connections";

        #endregion

        #region Context Keys

        public const string CONTEXT_KEYS = "Context keys";

        #endregion Context Keys

        #region Runtime

        public const string RUNTIME = "Runtime";

        #endregion Runtime
    }
}
