/*
 * Holds the fixed names used by runtime logging: the logger name, the configuration file name, the
 * log file base name, the product tag, two switches and a set of category strings. The const
 * members are compiled into every caller as literal values. The static readonly categories are
 * read from this class at run time. MessageLoop passes RUNTIME as the category when it logs a
 * failed invoke.
 */
namespace Torrovio.Core
{
    public static class RuntimeLoggerConsts
    {
        public const string LOG_LOGGER_NAME = "RuntimeLog";
        public const string LOG_CONFIG = "TorrovioRuntimeConfig.xml";
        public const string LOG_FILE = "TorrovioRobotRuntime";
        public const string LOG_PRODUCT = "Runtime";
        public const bool LOG_APP_DATA = true;
        public const bool LOG_CONFIG_BASE_USER_PATH = true;

        /// <summary>
        /// Category strings passed as the first argument of logger calls, as in
        /// mLogger.LogError&lt;MessageLoop&gt;(RuntimeLoggerConsts.RUNTIME, ...).
        /// </summary>
        public static readonly string CONFIGURATION = "Configuration";
        public static readonly string CONTROLS = "Controls";
        public static readonly string DIAGNOSTIC = "Diagnostic";
        public static readonly string RUNTIME = "Runtime";
        public static readonly string DEPLOYMENT = "Deployment";
        public static readonly string SETTINGS = "Settings";
        public static readonly string ENVIRONMENT_OVERRIDES = "Environment Overrides";
        public static readonly string CITRIX = "Citrix";
        public static readonly string EXPRESS_TRANSLATORS = "Express Translators";
        public static readonly string PLAYBACK = "Playback";
        public static readonly string SCRIPT = "Script";
        public static readonly string AUTHENTICATION = "Authentication";
        public static readonly string SCOPED_MEMBERS = "ScopedMembers";
        public static readonly string AI = "AI";
        public static readonly string AUTOPILOT = "Autopilot";
        public static readonly string UNIT_TESTS = "UnitTests";
        public static readonly string RECORDING = "Recording";
        public static readonly string EXCEPTION = "Exception";
        public static readonly string TASK_MODELER = "TaskModeler";
        public static readonly string RASL = "RASL";
    }
}
