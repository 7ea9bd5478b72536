/*
 * Numeric event ids for log entries, grouped by area into the ranges named in the section
 * comments. Within each group, ids count up from just above the range start, for example 1001 to
 * 1008 for runtime control.
 */
namespace RaltaRix.Services
{
    public static class EventIdentity
    {
        /// <summary>
        /// UNKNOWN is static readonly rather than const, so unlike the ids below it cannot be a
        /// switch case label or an attribute argument; its value is 0.
        /// </summary>
        public static readonly int UNKNOWN = 0;

        /// <summary>
        /// 100 sits below every ranged group, all of which start at 1000 or higher.
        /// </summary>
        public const int EVENT_LOG_INITIALIZATION = 100;

        // Runtime control messages (1000 - 1999)
        public const int RUNTIME_STARTUP = 1001;
        public const int RUNTIME_SHUTDOWN = 1002;
        public const int RUNTIME_PROJECT_STARTUP = 1003;
        public const int RUNTIME_PROJECT_SHUTDOWN = 1004;
        public const int RUNTIME_SERVICE_STARTUP = 1005;
        public const int RUNTIME_SERVICE_SHUTDOWN = 1006;
        public const int RUNTIME_SERVICE_PROJECT_STARTUP = 1007;
        public const int RUNTIME_SERVICE_PROJECT_SHUTDOWN = 1008;

        // Deployment control messages (2000 - 2999)
        public const int DEPLOYMENT_PACKAGE_UPDATED = 2001;
        public const int DEPLOYMENT_PACKAGE_SECURITY_ERROR = 2002;

        // Diagnostics messages (3000 - 3999)
        public const int DIAGNOSTICS_APPLICATION_ERROR = 3001;
        public const int MISSING_PDB_FILE = 3002;

        // Robot worker service messages (4000 - 4999)
        public const int SERVICE_STARTUP = 4001;
        public const int SERVICE_SHUTDOWN = 4002;
        public const int SERVICE_AUTOMATION_EXECUTION_START = 4003;
        /// <summary>
        /// Start and stop ids come in consecutive pairs, for example 4003 and 4004.
        /// </summary>
        public const int SERVICE_AUTOMATION_EXECUTION_STOP = 4004;
        public const int SERVICE_AUTOMATION_INVALID_REQUEST = 4005;

        // Project Messages (5000 - 9999)
        public const int AUTOMATION_ENTRY_POINT_START = 5001;
        /// <summary>
        /// Project ids have the widest range, 5000 to 9999, and only these two are defined.
        /// </summary>
        public const int AUTOMATION_ENTRY_POINT_STOP = 5002;
    }
}
