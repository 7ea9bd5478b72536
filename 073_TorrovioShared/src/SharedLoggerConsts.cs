/*
 * Names of the shared loggers. They are static readonly fields rather than const, so other
 * assemblies read the values at run time instead of having them copied in when compiled.
 */
namespace Torrovio.Shared
{
    public static class SharedLoggerConsts
    {
        /// <summary>
        /// Name of configuration logger.
        /// </summary>
        public static readonly string CONFIGURATION = "Configuration";
        /// <summary>
        /// Name of system logger.
        /// </summary>
        public static readonly string SYSTEM = "System";
        /// <summary>
        /// Name of feature switch logger.
        /// </summary>
        public static readonly string FEATURE_SWITCH = "Feature Switch";
        /// <summary>
        /// Name of logger.
        /// </summary>
        public static readonly string LOGGER = "Logger";
    }
}
