/*
 * Section names that the config processors look up in logger configuration files.
 */
namespace Torrovio.Shared.Logger
{
    public static class FileLoggerConsts
    {
        public const string LOG_CATEGORIES_CONFIG = "LogCategories";
        public const string LOGGING_CONFIG = "Logging";
    }
}
