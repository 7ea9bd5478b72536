/*
 * Contract that exposes one read-only string setting for logging.
 */
namespace Torrovio.Shared
{
    public interface ILoggerOptionsService
    {
        /// <summary>
        /// Log file suffix
        /// </summary>
        string LogSuffix { get; }
    }
}
